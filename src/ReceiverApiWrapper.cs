/*
 * Wraps the receiver API object for one measurement card. Bind attaches a fixed set of register
 * latches to the hardware manager and records most of them in a latch list sorted by offset.
 * InstantiateReceiverApi then creates the receiver object that the other members drive. For each
 * channel, sample rates are clamped to a range derived from the clock rates, and channel and input
 * filter settings are written into the receiver's channels. Summed flatness and phase arrays are
 * windowed and inverse-transformed into FIR taps, and any change to that data sets a stale flag so
 * the next ApplyFlatness recomputes. Bind must run before the sample-rate calls and Init before
 * ApplyFlatness, because they set the rate limits, windows and flatness input filter those calls
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.HWControl.CalModules;
using Agilent.SAPhysics;
using Agilent.SAPhysics.BackusDsp;
using BlockMemoryManager;

// ============================================================================
// CLASS: ReceiverApiWrapper
//
// Managed version of Receiver API.
// ============================================================================
namespace HADS
{
    /// <summary>
    /// Overrides Bind and Init from LogicalMeasHW. The public latch fields must be assigned before
    /// Bind, because Bind calls Bind on each of them and checks only Meas0SampleSelectRegisters for
    /// null.
    /// </summary>
    public class ReceiverApiWrapper : LogicalMeasHW
    {
        #region Friend

        /// <summary>
        /// Bind binds every latch field below, but only those from ReceiverRegisters onward go into
        /// latchList; FeldsparPLLLVDSLatch and VersionLatch are left out of it.
        /// </summary>
        public ManagedLatch FeldsparPLLLVDSLatch;
        public ManagedLatch VersionLatch;
        public ManagedLatch ReceiverRegisters;
        public ManagedLatch Meas0SampleSelectRegisters;
        public ManagedLatch Meas1SampleSelectRegisters;
        public ManagedLatch FeldsparControlRegisters;
        public ManagedLatch FeldsparPllRegisters;
        public ManagedLatch FeldsparGateARegisters;
        public ManagedLatch FeldsparGateBRegisters;
        public ManagedLatch FeldsparFilt2Registers;
        public ManagedLatch FeldsparFilt1Registers;
        public ManagedLatch ReceiverDma1Registers;
        public ManagedLatch ReceiverDma2Registers;
        /// <summary>
        /// Combined with HardwareSuffix to open the native IO session in Bind, and to look up the
        /// device extension pointer, when the hardware is not simulated.
        /// </summary>
        public String DeviceName;
        /// <summary>
        /// Passed to the Receiver in InstantiateReceiverApi and used by Wait and EventSubscribe;
        /// ValidHardware reports false while it is null.
        /// </summary>
        public DriverPort DevicePort;
        /// <summary>
        /// Init compares this to exactly 3.0E8 to pick the extended window's length and transition
        /// width.
        /// </summary>
        public double AdcClockRate;
        /// <summary>
        /// Bind takes the smaller of this and FeldsparClockRate as the maximum sample rate.
        /// </summary>
        public double FpgaSandboxClockRate;
        public double FeldsparClockRate;
        public double MemoryClockRate;
        public UInt32 MemorySizeMB;
        public Boolean InvertAdcData;
        /// <summary>
        /// InstantiateReceiverApi sets this to 2 for QUASAR hardware whose version reads below
        /// 0x0202; otherwise it keeps the value it was given.
        /// </summary>
        public int m_AdcSamplesPerClock; // Just a guess...call it analog bandwidth/clock.

        #endregion

        #region protected

        /// <summary>
        /// Zero until Bind runs, so LimitSampleRate clamps every rate to 0.0 before then.
        /// </summary>
        protected double m_MaxSampleRate;
        /// <summary>
        /// Zero means not yet computed. The MinSampleRate getter fills it lazily, but
        /// LimitSampleRate reads the field directly, so the lower clamp stays 0.0 until that getter
        /// has been read.
        /// </summary>
        protected double m_MinSampleRate;

        /// <summary>
        /// Exactly two ensembles, one each for channels 0 and 1; ChannelFilters and
        /// ApplyChannelFilter index this array without a bounds check, so any other channel throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected FeldsparFilterEnsemble[] m_channelFilters;

        /// <summary>
        /// The spec last written to each channel by ApplyChannelFilter, set to null when that
        /// method falls back to a Gaussian shape.
        /// </summary>
        protected Agilent.CommonBaseband.HWControl.CustomFilterSpec[] m_LastChannelFilter;

        /// <summary>
        /// Chooses where flatness taps go: true writes them to the channel filter and halves
        /// CorrectionFilterSize to 256; false stores them in m_FlatnessInputFilter with a size of
        /// 512.
        /// </summary>
        protected bool m_UseChannelFilterForFlatness = false;
        /// <summary>
        /// Working buffers of ComputeFlatness. m_FinalFlatness holds summed dB values and
        /// m_FinalPhase summed radians, both 2 x CorrectionFilterSize long; the rest stay null
        /// until the first successful computation.
        /// </summary>
        protected double[] m_FinalFlatness;
        protected double[] m_FinalPhase;
        protected double[] m_FlatnessFilterTaps;
        protected double[] m_window;
        protected double[] m_ExtendedWindow;
        protected double[] m_ResultantFlatnessFilter;
        protected double[] m_ResultantPhaseFilter;
        protected double[] m_FinalFlatnessPower;
        protected double[] m_FlatnessFilterInitialTaps;
        protected double[] m_Filter;
        protected double[] m_ShiftedArray;
        protected double m_FlatnessFilterGain;
        /// <summary>
        /// Starts true so the first ApplyFlatness builds the per-channel stale flags; every add,
        /// remove or flatness-set change sets it again.
        /// </summary>
        protected Boolean m_correctionFilterStale = true;
        /// <summary>
        /// Empty until ApplyFlatness sees the global stale flag; while it is empty no channel
        /// counts as stale.
        /// </summary>
        protected Boolean[] m_channelFlatnessStale = new Boolean[0];
        protected double m_flatBandwidth;
        protected Boolean m_shapeWindow = false;
        /// <summary>
        /// Holds the centre element of the summed flatness in dB, taken before windowing.
        /// </summary>
        protected double m_FlatnessVideoShift = 0;
        protected Boolean m_rotateSpectrum = false;
        /// <summary>
        /// Records which window the current taps were built with, so calling ApplyFlatness with the
        /// other choice forces a recompute even when nothing is stale.
        /// </summary>
        protected Boolean m_WindowExtended = false;
        protected ReceiverInputFilter m_FlatnessInputFilter;
        /// <summary>
        /// Every filter made by InputFilterFactory, including m_FlatnessInputFilter;
        /// SetupInputFilter allows at most one of them to be on for a channel.
        /// </summary>
        protected List<ReceiverInputFilter> m_InputFilters;

        // Event handling variables
        protected ReceiverEventDelegate m_EventDelegate;
        /// <summary>
        /// One slot per ReceiverEvents value, created on first subscription and signalled by
        /// EventCallback.
        /// </summary>
        protected System.Threading.ManualResetEvent[] m_EventHandles;

        /// <summary>
        /// Filled in Bind and sorted by Finish; the device port uses it to map a register offset
        /// back to its latch.
        /// </summary>
        protected ReceiverLatchList latchList;
        /// <summary>
        /// Holds per-channel collections of flatness and phase arrays in FlatnessData and
        /// PhaseData; the CurrentReceiverFlatnessSet setter copies into this object instead of
        /// replacing it.
        /// </summary>
        protected ReceiverFlatnessSet m_FlatnessSet;

        #endregion

        #region private

        private Agilent.CommonBaseband.HWControl.Receiver m_ReceiverApi;
        private IFeldsparAlignment m_Calibrator = null;

        #endregion

        #region public

        /// <summary>
        /// Touches no hardware; m_ReceiverApi stays null until InstantiateReceiverApi, so members
        /// that go through ReceiverApi throw NullReferenceException before that call.
        /// </summary>
        public ReceiverApiWrapper()
        {
            latchList = new ReceiverLatchList();
            m_FlatnessSet = new ReceiverFlatnessSet();

            // Setup the filter bank ensemble
            m_channelFilters = new FeldsparFilterEnsemble[2];
            m_channelFilters[0] = new FeldsparFilterEnsemble();
            m_channelFilters[1] = new FeldsparFilterEnsemble();
            m_LastChannelFilter = new Agilent.CommonBaseband.HWControl.CustomFilterSpec[2];

            Array eventValues = Enum.GetValues(typeof(ReceiverEvents));
            // Slots are indexed by the event's position in Enum.GetValues, as found by
            // Array.IndexOf, not by the enum's numeric value.
            m_EventHandles = new System.Threading.ManualResetEvent[eventValues.Length];
        }

        #region Register Latches

        /// <summary>
        /// Null until InstantiateReceiverApi has run.
        /// </summary>
        public Agilent.CommonBaseband.HWControl.Receiver ReceiverApi
        {
            get
            {
                return m_ReceiverApi;
            }
        }

        // These functions are the only ones that should be calling 
        // BlockMemoryManager directly.
        public ManagedLatch PLLLVDSLatch
        {
            // Returns the same object as the public field FeldsparPLLLVDSLatch.
            get
            {
                return FeldsparPLLLVDSLatch;
            }
        }

        #endregion

        #region HW Specific Getters and Setters

        /// <summary>
        /// Treats an Invert register value of 1 as true and any other value as false.
        /// </summary>
        public bool AdcInputInvert
        {
            get
            {
                bool value = false;
                if (ReceiverApi.RxFpga.Adc.Invert == 1)
                {
                    value = true;
                }
                return value;
            }
            // Writes 1 or 0 and then applies the FPGA settings at once, so the change reaches the
            // hardware before the setter returns.
            set
            {
                if (value == true)
                {
                    ReceiverApi.RxFpga.Adc.Invert = 1;
                }
                else
                {
                    ReceiverApi.RxFpga.Adc.Invert = 0;
                }
                // Need to write this upstream manuallly
                ReceiverApi.RxFpga.Apply(true);
            }
        }

        /// <summary>
        /// False whenever DevicePort is null; otherwise the port decides.
        /// </summary>
        public bool ValidHardware
        {
            get
            {
                bool returnValue = false;
                if (DevicePort != null)
                    returnValue = DevicePort.ValidHardware;

                return returnValue;
            }
        }

        public double MaxSampleRate
        {
            get
            {
                return m_MaxSampleRate;
            }
        }

        /// <summary>
        /// Computed once and cached. For example, an input sample rate of 3.0E8 gives 3.0E8 /
        /// 16777216, about 17.88. With no receiver yet, 10.0 is cached and stays until Bind resets
        /// the field to zero.
        /// </summary>
        public double MinSampleRate
        {
            get
            {
                if (m_MinSampleRate == 0.0)
                {
                    if (m_ReceiverApi != null)
                    {
                        m_MinSampleRate = m_ReceiverApi.Channels[0].InputSampleRate / (int)((uint)1 << 24);
                    }
                    else
                        m_MinSampleRate = 10.0;  // Make something up.
                }
                return m_MinSampleRate;
            }
        }

        /// <summary>
        /// Returns the clock rate as-is, without multiplying by AdcSamplesPerClock.
        /// </summary>
        public double AdcSampleRate
        {
            get
            {
                return AdcClockRate;
            }
        }

        // How big of a filter can we use.
        public int CorrectionFilterSize
        {
            // Flatness and phase arrays must be twice this size, and Init sizes both windows from
            // it; if m_UseChannelFilterForFlatness changes after Init, the windows no longer match
            // until Init runs again.
            get
            {    
                if (m_UseChannelFilterForFlatness)
                    return 256;
                return 512;
            }
        }

        /// <summary>
        /// These expose the ComputeFlatness buffers directly; each is null until a successful
        /// computation has filled it.
        /// </summary>
        public double[] FinalFlatness { get { return m_FinalFlatness; } }
        public double[] ResultantFinalFlatness { get { return m_ResultantFlatnessFilter; } }
        public double[] FlatnessFilterTaps { get { return m_FlatnessFilterTaps; } }
        public double[] ResultantPhase { get { return m_ResultantPhaseFilter; } }
        public double[] FinalPhase { get { return m_FinalPhase; } }
        public double FlatBandwidth
        {
            get
            {
                return m_flatBandwidth;
            }
            set
            {
                m_flatBandwidth = value;
            }
        }

        public double[] Window { get { return m_window; } }

        /// <summary>
        /// Stored and returned here only; nothing in this class reads it.
        /// </summary>
        public Boolean ShapeWindow
        {
            get
            {
                return m_shapeWindow;
            }
            set
            {
                m_shapeWindow = value;
            }
        }

        /// <summary>
        /// Only meaningful after ComputeFlatness; reset to zero at the start of each computation.
        /// </summary>
        public double FlatnessVideoShift { get { return m_FlatnessVideoShift; } }

        // Are the filter compensations we have up to date.
        public Boolean CorrectionFilterStale
        {
            get
            {
                return m_correctionFilterStale;
            }

            set
            {
                m_correctionFilterStale = value;
            }
        }

        // This can be called experimentally when there is no marker peak in the center of the spectrum and you wish to
        // set it up for computation of the correction filter as if there were one.
        public Boolean RotateSpectrum
        {
            get
            {
                return m_rotateSpectrum;
            }

            set
            {
                m_rotateSpectrum = value;
            }
        }

        public int AdcSamplesPerClock
        {
            get
            {
                return m_AdcSamplesPerClock;
            }
        }

        // This is a single input filter that we use for doing the flatness fir.
        public ReceiverInputFilter FlatnessInputFilter
        {
            get
            {
                return m_FlatnessInputFilter;
            }
        }
        public ReceiverFlatnessSet CurrentReceiverFlatnessSet
        {
            get
            {
                return m_FlatnessSet;
            }

            // Marks the correction stale only when Equals reports a difference, so assigning an
            // equal set does not cause a recompute.
            set
            {
                if (!m_FlatnessSet.Equals(value))
                {
                    m_FlatnessSet.Set(value);
                    m_correctionFilterStale = true;
                }
            }
        }

        /// <summary>
        /// Leaves the calibrator out of XML serialization, so it must be assigned in code before
        /// InstantiateReceiverApi.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IFeldsparAlignment Calibrator
        {
            get
            {
                return m_Calibrator;
            }
            // InstantiateReceiverApi passes the receiver whatever object is set at that moment;
            // assigning a new one later does not hand it to an existing receiver.
            set
            {
                m_Calibrator = value;
            }
        }
        #endregion

        #region LogicalMeasHW members

        public override void Bind(HardwareManager hwMgr)
        {
            // For example, a sandbox clock of 2.5E8 and a Feldspar clock of 3.0E8 give a maximum
            // sample rate of 2.5E8.
            if (FpgaSandboxClockRate < FeldsparClockRate)
                m_MaxSampleRate = FpgaSandboxClockRate;
            else
                m_MaxSampleRate = FeldsparClockRate;
            // Clears the cached minimum so MinSampleRate recomputes it from the receiver on its
            // next read.
            m_MinSampleRate = 0.0;

            // Bind the constant register maps to the hardware.
            FeldsparPLLLVDSLatch.Bind(hwMgr);
            VersionLatch.Bind(hwMgr);
            ReceiverRegisters.Bind(hwMgr);
            // 402 Latches won't bind. Therefore check for null.
            if (Meas0SampleSelectRegisters != null)
            {
                // Meas1SampleSelectRegisters is assumed to be present whenever
                // Meas0SampleSelectRegisters is, since only Meas0 is checked.
                Meas0SampleSelectRegisters.Bind(hwMgr);
                Meas1SampleSelectRegisters.Bind(hwMgr);
            }
            FeldsparControlRegisters.Bind(hwMgr);
            FeldsparPllRegisters.Bind(hwMgr);
            FeldsparGateARegisters.Bind(hwMgr);
            FeldsparGateBRegisters.Bind(hwMgr);
            FeldsparFilt2Registers.Bind(hwMgr);
            FeldsparFilt1Registers.Bind(hwMgr);
            ReceiverDma1Registers.Bind(hwMgr);
            ReceiverDma2Registers.Bind(hwMgr);

            // Add the variable register maps to the parity check list.
            latchList.Add(ReceiverRegisters);
            // 402 Latches are null. Do not add those.
            if (Meas0SampleSelectRegisters != null)
            {
                latchList.Add(Meas0SampleSelectRegisters);
                latchList.Add(Meas1SampleSelectRegisters);
            }
            latchList.Add(FeldsparControlRegisters);
            latchList.Add(FeldsparPllRegisters);
            latchList.Add(FeldsparGateARegisters);
            latchList.Add(FeldsparGateBRegisters);
            latchList.Add(FeldsparFilt1Registers);
            latchList.Add(FeldsparFilt2Registers);
            latchList.Add(ReceiverDma1Registers);
            // Finish must follow the last Add, because Find searches only the sorted array that
            // Finish builds.
            latchList.Add(ReceiverDma2Registers);
            // Parity is handled by the device driver
            latchList.Finish();

            // Do the simulation dance for the Receiver card.
            if (!SimulatedHardware)
            {
                // When the hardware is simulated this block is skipped, and DevicePort gets no
                // handle, latch list or device info.
                NativeWrapper.IOSession deviceHandle = new NativeWrapper.IOSession(DeviceName, HardwareSuffix);

                // Get the device port setup and add it to the logical hw
                DevicePort.SetDeviceHandle(deviceHandle);
                DevicePort.SetLatchList(latchList);
                DevicePort.SetDeviceInfo(new ManagedNonTransparentBridgeDeviceInfo(HardwareManagerWrapper.GetDeviceExtensionPointer(this.DeviceName, this.HardwareSuffix)));
            }
        }

        /// <summary>
        /// Builds two mirrored Kaiser windows of 2 x CorrectionFilterSize points and creates the
        /// input filter list together with its first entry, the flatness input filter.
        /// </summary>
        public override void Init()
        {
            // The first half holds the response reversed and the second half holds it in order.
            // With a size of 512, elements 511 and 512 both take kaiserLowMem[0].
            m_window = new double[CorrectionFilterSize * 2]; // CorrectionFilterSize should be a power of 2.
            double fltLength = 435.2;
            double tw = 0.17647;
            double[] kaiserLowMem = Dsp.FilterStdResponse(Dsp.FilterTypes.Kaiser_Low_Memory, fltLength, tw, CorrectionFilterSize);

            for (int i1 = 0; i1 < CorrectionFilterSize; ++i1)
            {
                // We're going to use the complement of this window, so reverse it here.
                m_window[i1] = kaiserLowMem[CorrectionFilterSize - 1 - i1];
                m_window[i1 + CorrectionFilterSize] = kaiserLowMem[i1];
            }

            // Exact equality with 3.0E8 selects 475.0 and 0.05263; any other clock rate, however
            // close, gets 462.5 and 0.112.
            fltLength = AdcClockRate == 3.0E8 ? 475.0 : 462.5;
            tw = AdcClockRate == 3.0E8 ? 0.05263 : 0.112;

            kaiserLowMem = Dsp.FilterStdResponse(Dsp.FilterTypes.Kaiser_Low_Memory, fltLength, tw, CorrectionFilterSize);
            // Same mirrored layout as m_window, chosen when ApplyFlatness is called with
            // extendWindow set.
            m_ExtendedWindow = new double[CorrectionFilterSize * 2];
            for (int i1 = 0; i1 < CorrectionFilterSize; ++i1)
            {
                // We're going to use the complement of this window, so reverse it here.
                m_ExtendedWindow[i1] = kaiserLowMem[CorrectionFilterSize - 1 - i1];
                m_ExtendedWindow[i1 + CorrectionFilterSize] = kaiserLowMem[i1];
            }

#region Build FlatnessInputFilter
            // Must be created before InputFilterFactory runs, since that method adds to this list;
            // calling Init again drops every filter made earlier.
            m_InputFilters = new List<ReceiverInputFilter>();
            m_FlatnessInputFilter = this.InputFilterFactory();
#endregion
        }

        /// <summary>
        /// Virtual so derived hardware types can build the receiver differently.
        /// </summary>
        public virtual void InstantiateReceiverApi(HardwareType type)
        {
            // 614 has a different clock speed.
            if (type == HardwareType.QUASAR)
            {
                // Anything that has version < 0x0202 is rev A, and runs 2 samples per clock
                UInt16 version = 0;
                // If VersionLatch is null or unbound, version stays 0, which is below 0x0202, so
                // QUASAR hardware then runs at 2 samples per clock.
                if (VersionLatch != null && VersionLatch.Bound == true)
                    VersionLatch.Get(ref version);
                if (version < 0x0202)
                    m_AdcSamplesPerClock = 2;
            }
            // DevicePort and the calibrator must be set up first, because their current references
            // are passed here.
            m_ReceiverApi = new Agilent.CommonBaseband.HWControl.Receiver(this.DevicePort, this.m_Calibrator, this.AdcClockRate, this.FpgaSandboxClockRate, this.FeldsparClockRate, this.MemoryClockRate, (int)this.MemorySizeMB, this.InvertAdcData, type);
        }

        #endregion        
        #region IReceiver members

        /// <summary>
        /// Clamps the rate through LimitSampleRate before writing it to the channel.
        /// </summary>
        public void SetSampleRate(int channelIn, double sampleRateIn)
        {
            ReceiverApi.Channels[channelIn].SampleRate = LimitSampleRate(sampleRateIn);
        }

        public double GetSampleRate(int channelIn)
        {
            return ReceiverApi.Channels[channelIn].SampleRate;
        }

        /// <summary>
        /// Walks the channel's flatness collection to position n and returns that element. A
        /// negative n or an n past the end returns null, as does an element that is not a double
        /// array.
        /// </summary>
        public double[] GetFlatnessPiece(int n, int channel)
        {
            IEnumerator it = m_FlatnessSet.FlatnessData[channel].GetEnumerator();
            for (int k = 0; it.MoveNext(); ++k)
                if (k == n)
                {
                    double[] data = it.Current as double[];
                    return data;
                }
            return null;
        }

        public FeldsparFilterEnsemble ChannelFilters(int channel)
        {
            return m_channelFilters[channel];
        }

        public Agilent.CommonBaseband.HWControl.CustomFilterSpec LastChannelFilter(int channel)
        {
            return m_LastChannelFilter[channel];
        }

        /// <summary>
        /// The maximum is checked first, then the minimum, so the minimum wins if it is larger. For
        /// example, with a maximum of 2.5E8, an input of 3.0E8 returns 2.5E8.
        /// </summary>
        public double LimitSampleRate(double inputSampleRate)
        {
            if (inputSampleRate > m_MaxSampleRate)
                inputSampleRate = m_MaxSampleRate;
            if (inputSampleRate < m_MinSampleRate)
                inputSampleRate = m_MinSampleRate;
            return inputSampleRate;
        }

        // For whatever reason, the HWControl FilterModes does not match
        // the Physics ChannelFilterShapeEnum.
        public static Filter.FilterShapes GetFilterShapeSetting(Agilent.Physics.ChannelFilterShapeEnum arg)
        {
            return FeldsparFilterEnsemble.GetFilterShapeSetting(arg);
        }

        /// <summary>
        /// Falls back to a Gaussian shape whenever the ensemble reports it cannot be implemented on
        /// this receiver.
        /// </summary>
        public void ApplyChannelFilter(int channel)
        {
            if (ChannelFilters(channel).CanBeImplemented(m_ReceiverApi))
            {
                // implement it so the check against the last filter 
                // we implemented is updated right.
                ChannelFilters(channel).SetImplemented(true, m_ReceiverApi);

                // The channel registers and m_LastChannelFilter change only when this returns
                // true; otherwise the receiver keeps its current filter.
                if (ChannelFilters(channel).NeverBeenImplemented())
                {
                    CustomFilterSpec filter = ChannelFilters(channel).Filter;

                    m_LastChannelFilter[channel] = filter;

                    // A spec with no taps leaves the channel Gaussian, while m_LastChannelFilter
                    // still records that spec.
                    if (filter.TapCount > 0)
                    {
                        m_ReceiverApi.Channels[channel].ChannelFilter.Shape = Filter.FilterShapes.CUSTOM;
                        m_ReceiverApi.Channels[channel].ChannelFilter.Mode = filter.Mode;
                        m_ReceiverApi.Channels[channel].ChannelFilter.TapCount = filter.TapCount;
                        m_ReceiverApi.Channels[channel].ChannelFilter.Delay = filter.Delay;
                        m_ReceiverApi.Channels[channel].ChannelFilter.SetCustomFilterTaps(filter.Coef);
                    }
                    else
                        m_ReceiverApi.Channels[channel].ChannelFilter.Shape = Filter.FilterShapes.GAUSSIAN;
                }
            }
            else
            {
                // Clearing the last filter records that no custom spec is in effect on this
                // channel.
                m_ReceiverApi.Channels[channel].ChannelFilter.Shape = Filter.FilterShapes.GAUSSIAN;
                m_LastChannelFilter[channel] = null;
            }
        }

        /// <summary>
        /// Does nothing when there is no device port.
        /// </summary>
        public void Wait(int microseconds)
        {
            if (DevicePort != null)
                DevicePort.Wait(microseconds);
        }

        /// <summary>
        /// Returns false without touching the stale flag when the channel is outside FlatnessData
        /// or the length is not 2 x CorrectionFilterSize (1024 when the size is 512).
        /// </summary>
        public Boolean AddFlatnessCorrection(int channel, double[] values)
        {
            if (channel >= 0 && channel < m_FlatnessSet.FlatnessData.Length)
            {
                if (values.Length != CorrectionFilterSize * 2)
                    return false;
                m_FlatnessSet.FlatnessData[channel].Add(values);
                m_correctionFilterStale = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Has no length check and returns true for any valid channel, and marks the correction
        /// stale even if the array was not in the collection.
        /// </summary>
        public Boolean RemoveFlatnessCorrection(int channel, double[] values)
        {
            if (channel >= 0 && channel < m_FlatnessSet.FlatnessData.Length)
            {
                m_FlatnessSet.FlatnessData[channel].Remove(values);
                m_correctionFilterStale = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Phase arrays are in radians and follow the same length rule as flatness arrays.
        /// </summary>
        public Boolean AddPhaseCorrection(int channel, double[] values)
        {
            if (channel >= 0 && channel < m_FlatnessSet.PhaseData.Length)
            {
                if (values.Length != CorrectionFilterSize * 2)
                    return false;
                m_FlatnessSet.PhaseData[channel].Add(values);
                m_correctionFilterStale = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like RemoveFlatnessCorrection, but acts on the phase collection.
        /// </summary>
        public Boolean RemovePhaseCorrection(int channel, double[] values)
        {
            if (channel >= 0 && channel < m_FlatnessSet.PhaseData.Length)
            {
                m_FlatnessSet.PhaseData[channel].Remove(values);
                m_correctionFilterStale = true;
                return true;
            }
            return false;
        }

#region Set up input filter stuff
        /// <summary>
        /// Registering the filter in m_InputFilters is what lets SetupInputFilter see it; Init must
        /// have created the list first.
        /// </summary>
        public ReceiverInputFilter InputFilterFactory()
        {
            ReceiverInputFilter inpFilt = new ReceiverInputFilter();
            m_InputFilters.Add(inpFilt);
            return inpFilt;
        }

        public Boolean SetupInputFilter(int sChannel)
        {
            UInt32 channel = (UInt32)sChannel;
            ReceiverInputFilter inT = null;
            // Two or more filters on for the same channel is an error, even if they hold identical
            // settings.
            foreach (ReceiverInputFilter inp in m_InputFilters)
            {
                if (inp.GetOn(channel))
                {
                    if (inT != null)
                        throw new Exception("Too many active input filters");
                    inT = inp;
                }
            }
            if (inT != null)
            {
                // Registers are written only when the active filter is stale, and then its flag is
                // cleared; custom taps are written only for the CUSTOM shape.
                if (inT.GetStale(channel))
                {
                    this.ReceiverApi.Channels[channel].InputFilter.Shape = inT.GetShape(channel);
                    this.ReceiverApi.Channels[channel].InputFilter.Alpha = inT.GetAlpha(channel);
                    this.ReceiverApi.Channels[channel].InputFilter.Bandwidth = inT.GetBandwidth(channel);
                    this.ReceiverApi.Channels[channel].InputFilter.Delay = inT.GetDelay(channel);
                    this.ReceiverApi.Channels[channel].InputFilter.Mode = inT.GetMode(channel);
                    this.ReceiverApi.Channels[channel].InputFilter.TapCount = inT.GetTapCount(channel);
                    if (inT.GetShape(channel) == Filter.FilterShapes.CUSTOM)
                        this.ReceiverApi.Channels[channel].InputFilter.SetCustomFilterTaps(inT.GetTaps(channel));

                    inT.SetStale(channel, false);
                }
                // Every other filter is marked stale because the channel now holds another
                // filter's settings, so whichever becomes active next writes all of its fields
                // again.
                foreach (ReceiverInputFilter inp in m_InputFilters)
                    if (inp != inT)
                        inp.SetStale(channel, true);
            }
            else
            {
                // With no filter on, the channel is bypassed and every filter is marked stale for
                // it.
                this.ReceiverApi.Channels[channel].InputFilter.Shape = Filter.FilterShapes.BYPASS;
                foreach (ReceiverInputFilter inp in m_InputFilters)
                    inp.SetStale(channel, true);
            }

            // Returns true on every path that does not throw.
            return true;
        }
        /// <summary>
        /// Only channels below 2 are handled; requests for higher channels are ignored.
        /// </summary>
        public void TurnOffInputFilter(int channel)
        {
            if (channel < 2)
            {
                this.ReceiverApi.Channels[channel].InputFilter.Shape = Filter.FilterShapes.BYPASS;
                foreach (ReceiverInputFilter inp in m_InputFilters)
                    inp.SetStale((UInt32)channel, true);
            }
        }
#endregion

        /* Inverse z transform of the piece wise cosine upper and lower bandpass names because of the shift induced by down conversion
         *This is to counter the effect of the base band frequency response terms
         This is switchable with the shift spectrum function being used in cases where the frequency independant transfer function is not measured 
        TO generate time based FIR taps so that the piecewise frequency response passes in the passband of the channel filter
         * */
        public Boolean ApplyFlatness(int sChannel, Boolean extendWindow)
        {
            // Only apply the flatness if there has been a change
            // If the changing parameter is the method used to process the data,
            // set the data used to process in addition to the processing method.
            // We don't need to compute it, we just need to use the taps we got
            // and find the FirMethod to implement them.  The way it works is
            // someone changes the flatness correction, and the CorrectionFilterState
            // is marked as stale (or marked true) then on the next change, the flatness is 
            // computed.  So we just need to apply the correct (_implicit_ in the variables) 
            // flatness correction.
            UInt32 channel = (UInt32)sChannel;
            // A global change rebuilds the per-channel flags, all true and sized to the
            // FlatnessData count. Each call then clears only its own channel's flag, so other
            // channels still recompute on their own next call.
            if (m_correctionFilterStale)
            {
                m_channelFlatnessStale = new Boolean[m_FlatnessSet.FlatnessData.Length];
                for (int i1 = 0; i1 < m_channelFlatnessStale.Length; ++i1)
                    m_channelFlatnessStale[i1] = true;
            }
            // A channel beyond the flag array never counts as stale; it is recomputed only when
            // the window choice changes.
            Boolean channelStale = sChannel < m_channelFlatnessStale.Length && m_channelFlatnessStale[sChannel];
            if (channelStale || m_WindowExtended != extendWindow)
            {
                // With a size of 512, m_FlatnessFilterTaps holds 1024 interleaved values, so the
                // tap count is 512 and the delay 256.
                if (ComputeFlatness(sChannel, extendWindow))
                {
                    // Updated only on success, so a failed computation is tried again on the next
                    // call with the same window choice.
                    m_WindowExtended = extendWindow;
                    if (m_UseChannelFilterForFlatness)
                    {
                        this.ReceiverApi.Channels[channel].ChannelFilter.Shape = Filter.FilterShapes.CUSTOM;
                        this.ReceiverApi.Channels[channel].ChannelFilter.TapCount = m_FlatnessFilterTaps.Length / 2;
                        this.ReceiverApi.Channels[channel].ChannelFilter.SetCustomFilterTaps(m_FlatnessFilterTaps);
                        this.ReceiverApi.Channels[channel].ChannelFilter.Mode = Filter.FilterModes.WBW;
                    }
                    else
                    {
                        // These values only go into the flatness input filter object; they reach
                        // the receiver through SetupInputFilter.
                        m_FlatnessInputFilter.SetMode(channel, Filter.FilterModes.WBW);
                        m_FlatnessInputFilter.SetShape(channel, Filter.FilterShapes.CUSTOM);
                        m_FlatnessInputFilter.SetTapCount(channel, m_FlatnessFilterTaps.Length / 2);
                        m_FlatnessInputFilter.SetTaps(channel, m_FlatnessFilterTaps);
                        m_FlatnessInputFilter.SetDelay(channel, m_FlatnessFilterTaps.Length / 4);
                    }
                }
                else
                {
                    // If we didn't get a valid flatness correction, make sure we turn off the filter.

                    if (m_UseChannelFilterForFlatness)
                    {
                        this.ReceiverApi.Channels[channel].ChannelFilter.Shape = Filter.FilterShapes.GAUSSIAN;
                    }
                    else
                    {
                        // Without usable data the filter is set to a Gaussian shape, so no stale
                        // correction is left in place.
                        m_FlatnessInputFilter.SetShape(channel, Filter.FilterShapes.GAUSSIAN);
                    }
                }
            }
            // Both flags are cleared and true is returned even when ComputeFlatness failed.
            if (sChannel < m_channelFlatnessStale.Length)
                m_channelFlatnessStale[sChannel] = false;
            m_correctionFilterStale = false;
            return true;
        }

        public void EventSubscribe(ReceiverEvents inEvent, Agilent.Physics.AbortHandler abortHandler, bool resetEvent)
        {
            // The delegate is created once and shared across all events; EventCallback maps an
            // event back to its slot with the same Array.IndexOf lookup.
            int eventID = Array.IndexOf(Enum.GetValues(typeof(ReceiverEvents)), inEvent);

            if (m_EventDelegate == null)
            { // first time called
                m_EventDelegate = new ReceiverEventDelegate(this.EventCallback);
            }
            // The first subscription creates an unsignalled handle and subscribes while a
            // DriverPortContext with the abort handler is open. Later calls skip the receiver and
            // only reset the handle when resetEvent is set.
            if (m_EventHandles[eventID] == null)
            { // first time for this event
                m_EventHandles[eventID] = new System.Threading.ManualResetEvent(false);
                using (var context = new DriverPortContext(this.DevicePort, abortHandler))
                {
                    this.ReceiverApi.EventSubscribe(m_EventDelegate, inEvent, resetEvent);
                }
            }
            else if (resetEvent)
                m_EventHandles[eventID].Reset();
        }

        /// <summary>
        /// The event's position among the ReceiverEvents values is the index into m_EventHandles,
        /// as in EventSubscribe; that array was sized in the constructor from the number of values.
        /// </summary>
        public void EventCallback(Object sender, ReceiverEventArgs eventArgs)
        {
            int eventID = Array.IndexOf(Enum.GetValues(typeof(ReceiverEvents)), eventArgs.EventFlags);

            // The handle exists only if the event was subscribed through EventSubscribe, and it
            // stays signalled until a later subscription resets it.
            m_EventHandles[eventID].Set();
        }
#endregion
#endregion

#region Private

        /// <summary>
        /// Rotates the array in place by half its length and returns the same array; [a,b,c,d]
        /// becomes [c,d,a,b]. For interleaved complex data this moves whole complex pairs as long
        /// as the point count is even.
        /// </summary>
        protected double[] ShiftSpectrum(double[] inArray)
        {
            m_ShiftedArray = new double[inArray.Length];
            for (int i1 = 0; i1 < inArray.Length; ++i1)
                m_ShiftedArray[i1] = inArray[(i1 + inArray.Length / 2) % inArray.Length];

            Array.Copy(m_ShiftedArray, inArray, inArray.Length);
            return inArray;
        }

        // Returns FALSE if there is neither flatness nor phase data to compute a correction filter from.
        protected bool ComputeFlatness(int channel, Boolean extendWindow)
        {
            // We could test m_UseChannelFilterForFlatness and do different processing,
            // based on whether we are computing the final values for the 320's channel 
            // filter, or the 512's flatness corrector.  One is FIR and one is fft.  
            // For now, it doesn't matter.
            // Get the size from the Feldspar parameters, not from FlatnessFilterInitial FinalTaps/Flatness.
            this.m_FinalFlatness = new double[CorrectionFilterSize * 2];
            // Both sums start from fresh zeroed arrays on every call, so results from earlier
            // calls never carry over.
            this.m_FinalPhase = new double[CorrectionFilterSize * 2];

            // First we just seek through the set of Flatness sets
            IEnumerator it = this.m_FlatnessSet.FlatnessData[channel].GetEnumerator();
            IEnumerator phaseIt = this.m_FlatnessSet.PhaseData[channel].GetEnumerator();
            Boolean gotOne = false, gotPhase = false;
            m_FlatnessVideoShift = 0; // This is from the scalar term.
            // Adding dB arrays element by element multiplies their gains, so the pieces combine
            // into one response.
            while (it.MoveNext())
            {
                double[] data = it.Current as double[];
                for (int i1 = 0; i1 < data.Length; ++i1)
                    m_FinalFlatness[i1] += data[i1];
                gotOne = true;
            }
            // Phase data alone still yields a filter; the zeroed flatness means 0 dB, which is
            // unity magnitude.
            if (!gotOne && this.m_FlatnessSet.PhaseData[channel].Count != 0)
            {
                for (int i1 = 0; i1 < this.m_FinalFlatness.Length; ++i1)
                    this.m_FinalFlatness[i1] = 0;
                gotOne = true;
            }
            // Return FALSE if nothing is there.
            if (gotOne == false)
                return false;
            else
            {
                while (phaseIt.MoveNext())
                {
                    double[] data = phaseIt.Current as double[];
                    for (int i1 = 0; i1 < data.Length; ++i1)
                        this.m_FinalPhase[i1] += data[i1];
                    gotPhase = true;
                }
                m_FinalFlatnessPower = new double[m_FinalFlatness.Length];
                // With 1024 points this takes element 512, the centre of the summed response.
                m_FlatnessVideoShift = m_FinalFlatness[m_FinalFlatness.Length / 2];
                for (int i1 = 0; i1 < m_FinalFlatnessPower.Length; ++i1)
                    m_FinalFlatnessPower[i1] = Math.Pow(10.0, m_FinalFlatness[i1] / 20.0);

                double[] sideSmoothWindow = m_window;
                if (extendWindow)
                    sideSmoothWindow = m_ExtendedWindow;

                for (int i1 = 0; i1 < m_FinalFlatnessPower.Length; ++i1)
                    m_FinalFlatnessPower[i1] *= sideSmoothWindow[i1];


                double[] sidePhase = this.m_FinalPhase;
                // The phase is rotated only when phase data exists, so magnitude and phase stay
                // aligned bin for bin.
                if (this.m_UseChannelFilterForFlatness || this.m_rotateSpectrum)
                {
                    this.m_FinalFlatnessPower = this.ShiftSpectrum(m_FinalFlatnessPower);
                    if (gotPhase == true)
                        sidePhase = this.ShiftSpectrum(m_FinalPhase);
                }
                // Now we're going to inverse FFT the complex FlatnessPower to make the
                // TAps.
                m_FlatnessFilterInitialTaps = new double[m_FinalFlatnessPower.Length * 2];

                // Builds the interleaved complex spectrum, real then imaginary, as magnitude times
                // cos and sin of the phase.
                for (int i1 = 0; i1 < m_FinalFlatnessPower.Length; ++i1)
                {
                    m_FlatnessFilterInitialTaps[i1 * 2] = m_FinalFlatnessPower[i1] * Math.Cos(sidePhase[i1]);
                    m_FlatnessFilterInitialTaps[i1 * 2 + 1] = m_FinalFlatnessPower[i1] * Math.Sin(sidePhase[i1]);
                }
                // Now we've got a complex frequency response that we wish to change into a series of taps.
                // We need to do the inverse fft.
                Agilent.CommonBaseband.DspLib.Dsp.fft(m_FlatnessFilterInitialTaps, m_FinalFlatness.Length, -1);

                // After the inverse transform of 2 x CorrectionFilterSize points, rotating by half
                // puts the impulse response in the middle of the array.
                m_FlatnessFilterInitialTaps = ShiftSpectrum(m_FlatnessFilterInitialTaps);
                // Finally shift off the FIR filter that's attached.
                if (m_FlatnessFilterTaps == null)
                    m_FlatnessFilterTaps = new double[m_FlatnessFilterInitialTaps.Length / 2];

                // Keeps the middle half. With 2048 doubles, copying starts at double 512 and takes
                // 1024 doubles, which are complex points 256 to 767. The destination array is
                // allocated only once, so its length is fixed by the first run.
                for (int i1 = 0; i1 < m_FlatnessFilterTaps.Length; ++i1)
                    m_FlatnessFilterTaps[i1] = m_FlatnessFilterInitialTaps[i1 + m_FlatnessFilterInitialTaps.Length / 4];

                m_Filter = new double[m_FlatnessFilterTaps.Length];
                Array.Copy(m_FlatnessFilterTaps, m_Filter, m_FlatnessFilterTaps.Length);

                // A forward transform of the kept taps gives the response the truncated filter
                // actually achieves.
                Agilent.CommonBaseband.DspLib.Dsp.fft(m_Filter, m_Filter.Length / 2, 1);
                // These values are really the flatness correction filter.
                if (m_ResultantFlatnessFilter == null)
                    m_ResultantFlatnessFilter = new double[m_Filter.Length / 2];
                if (m_ResultantPhaseFilter == null)
                    m_ResultantPhaseFilter = new double[m_Filter.Length / 2];
                m_FlatnessFilterGain = 0;
                for (int i1 = 0; i1 < m_ResultantFlatnessFilter.Length; ++i1)
                {
                    m_ResultantFlatnessFilter[i1] = Math.Sqrt(m_Filter[2 * i1] * m_Filter[2 * i1] + m_Filter[2 * i1 + 1] * m_Filter[2 * i1 + 1]);
                    // Multiplying each bin by e^(-j*pi*(i1 - M/2)) removes the linear phase of the
                    // half-length delay. With M = 512, bin 257 is multiplied by -1.
                    double cosStuff = Math.Cos(-2.0 * Math.PI * m_ResultantFlatnessFilter.Length / 2.0 * (i1 - m_ResultantFlatnessFilter.Length / 2.0) / m_ResultantFlatnessFilter.Length);
                    double sinStuff = Math.Sin(-2.0 * Math.PI * m_ResultantFlatnessFilter.Length / 2.0 * (i1 - m_ResultantFlatnessFilter.Length / 2.0) / m_ResultantFlatnessFilter.Length);
                    m_ResultantPhaseFilter[i1] = Math.Atan2(cosStuff * m_Filter[2 * i1 + 1] + sinStuff * m_Filter[2 * i1],
                    cosStuff * m_Filter[2 * i1] - sinStuff * m_Filter[2 * i1 + 1]);
                    // The gain is summed from the magnitudes before they are normalized.
                    m_FlatnessFilterGain += m_ResultantFlatnessFilter[i1];
                }
                double normFactor = 0;
                // The centre bin is the unity reference unless the spectrum was rotated for a
                // marker, in which case bin 0 is. A zero magnitude there makes the factor infinite
                // and every tap infinite or NaN.
                if (m_rotateSpectrum == false)
                    normFactor = 1.0 / m_ResultantFlatnessFilter[m_ResultantFlatnessFilter.Length / 2];
                else
                    normFactor = 1.0 / m_ResultantFlatnessFilter[0];

                // Normalized so the center is unity gain.
                for (int i1 = 0; i1 < m_ResultantFlatnessFilter.Length; ++i1)
                    m_ResultantFlatnessFilter[i1] *= normFactor;

                // The hardware taps get the same scale, so the applied filter matches the
                // normalized response.
                for (int i1 = 0; i1 < m_FlatnessFilterTaps.Length; ++i1)
                    m_FlatnessFilterTaps[i1] *= normFactor;
            }
            return true;
        }

        /// <summary>
        /// Each pair of members shares a value, so the runtime treats the two as one value, and
        /// turning 49638 or 57574 back into a name may give either member of its pair.
        /// </summary>
        public enum PllSettings
        {
            pllForCmult0 = 49638, // rougly 348 MHz
            pllForCmult1 = 49638, // 348 MHz
            pllForCmult2 = 57574, // 402.5 MHz
            pllForCmult3 = 57574 // 402.5 MHz
        };
#endregion

    } // End class ReceiverApiWrapper


// Register Latch List Internal class
    public class LatchInfo : IComparable
    {
        /// <summary>
        /// Offset and length give the latch's byte range in register space, as read by
        /// ReceiverLatchList.Add.
        /// </summary>
        private ManagedLatch m_Latch;
        UInt32 offset, length;

        public LatchInfo(ManagedLatch latchIn, UInt32 offsetIn, UInt32 lenIn)
        {
            m_Latch = latchIn;
            offset = offsetIn;
            length = lenIn;
        }

        public ManagedLatch latch
        {
            get
            {
                return m_Latch;
            }
        }

        /// <summary>
        /// Treats overlap as equality: it returns 0 when the other offset equals this one or falls
        /// inside this latch's range. With this latch at 0x100, length 8, and the other at 0x104,
        /// it returns 0; swapping the two returns 1. The argument must be a LatchInfo.
        /// </summary>
        public virtual int CompareTo(Object obj)
        {
            LatchInfo li = obj as LatchInfo;
            if (offset == li.offset)
                return 0;
            else if (offset < li.offset && offset + length > li.offset)
                return 0;
            else if (offset < li.offset)
                return -1;
            else
                return 1;
        }

        /// <summary>
        /// Unsigned distance from the latch start; for example, start 0x100 and address 0x104 give
        /// 4.
        /// </summary>
        public UInt32 getOffset(UInt32 startPos)
        {
            return startPos - offset;
        }
    }

    /// <summary>
    /// Maps a register offset to the latch that covers it; all Add calls must come before Finish,
    /// and Find only works after it.
    /// </summary>
    public class ReceiverLatchList
    {
        ArrayList m_LatchArrayList;
        LatchInfo[] m_LatchArray;
        int numElements;

        public ReceiverLatchList()
        {
            m_LatchArrayList = new ArrayList();
        }

        public void Add(ManagedLatch latch)
        {
            LatchInfo latchInfo = null;

            // The register offset comes from the latch's IoRegisterCtrl control code and is cast
            // to UInt32.
            UInt32 offset = (UInt32)latch.Ctrl(NativeDefinitions.GlobalControlCodes.IoRegisterCtrl);

            UInt32 length = (UInt32)latch.NumberOfBytes;
            latchInfo = new LatchInfo(latch, offset, length);
            m_LatchArrayList.Add(latchInfo);
        }

        public void Finish()
        {
            // sort the array list
            m_LatchArrayList.Sort();
            // Sorting uses LatchInfo.CompareTo. Until Finish runs, the array Find searches is
            // null.
            m_LatchArray = (LatchInfo[])m_LatchArrayList.ToArray(typeof(LatchInfo));
            numElements = m_LatchArray.Length;
        }

        /// <summary>
        /// The search key is a 4-byte range, and array elements compare themselves to it, so an
        /// address inside a latch finds that latch. With a latch at 0x200 of 16 bytes, offset 0x20C
        /// returns that latch with startPos 12; a miss returns null and leaves startPos unchanged.
        /// </summary>
        public ManagedLatch Find(UInt32 offset, ref UInt32 startPos)
        {
            LatchInfo Lix = new LatchInfo(null, offset, 4);
            int where = Array.BinarySearch(m_LatchArray, Lix);
            if (where < 0 || where > numElements)
                return null;

            LatchInfo li = m_LatchArray[where];
            startPos = li.getOffset(offset);
            return li.latch;
        }
    }
}
