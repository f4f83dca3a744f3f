using System;
using System.Linq;
using Agilent.SAPhysics;
using Agilent.SAPhysics.BBIQ;
using Agilent.SAPhysics.Interfaces19;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.CommonBaseband.HWControl;
using Agilent.Common.DriverInfo;
using Agilent.Physics.ExternalMixerUSBMonitor;
using Agilent.Physics;
using Agilent.Physics.Logging;
using System.Threading;

using NativeDefinitions;

using Agilent.Physics.NativeWrapper;

using Agilent.Common.MemoryManager;

namespace HADS
{
    namespace SigAcq
    {
        /// <summary>
        /// Control and monitor the B2 receiver device/firmware/software.
        /// </summary>
        /// <remarks>
        /// This class is a Physics class and is used by tests in the Physics layer.  
        /// It provides a layer of abstraction on the B2 receiver driver (a managed 
        /// driver) thus allowing it to be used by the Physics tests.
        /// </remarks>
        public class B2Receiver : LogicalMeasHW
        {
            //These should equal driver enumerations for B2 series 
            private const int sm_B2MaxBlockSize = 4000000; //max allowable acquisition length
            private const int sm_B2MinBlockSize = 1; //min allowable acquisition length

            //Hardware dependent : Setting for Feldspar
            private const double sm_B2MaxSampleRate = 100000000; //max sample rate applied to the receiver chain always 100 MHz
            private const double sm_B2MinSampleRate = 10; //min allowable sample rate
            private const double sm_B2MaxCenterFrequency = 50000000; //max allowable center frequency for digital downconversion
            private const double sm_B2MinCenterFrequency = -50000000; //min allowable center frequency for digital downconversion
            private const double sm_B2MaxInputLevelVp = 1.0; //max allowable input level for the ADCs
            private const double sm_B2MaxOneChBW = 40.0e6; //the bandwith of one channel with the biggest filter

            public static int MaxBlockSize
            {
                get { return sm_B2MaxBlockSize; }
            }
            public static int MinBlockSize
            {
                get { return sm_B2MinBlockSize; }
            }
            public static double MaxSampleClockRate
            {
                get { return sm_B2MaxSampleRate; }
            }
            public static double MinSampleClockRate
            {
                get { return sm_B2MinSampleRate; }
            }
            public static double MaxCenterFrequency
            {
                get { return sm_B2MaxCenterFrequency; }
            }
            public static double MinCenterFrequency
            {
                get { return sm_B2MinCenterFrequency; }
            }
            public static double MaxInputLevelVp
            {
                get { return sm_B2MaxInputLevelVp; }
            }
            public static double MaxOneChBW
            {
                get { return sm_B2MaxOneChBW; }
            }

            //protected class members
            private ReceiverApiWrapper m_ReceiverApi;
            private B2ClockDistribution m_B2ClockDistribution;
            private BBIQPllLockStatus m_PllLockStatus;
            private B2MemoryController m_B2MemoryController;

            private SacqBBIQConfig m_Config; //most recently written configuration to hardware
            private int m_AvailableChannels; //how many channels are available for acquire
            private bool[] m_EnabledChannels; //you can enable multiple channels in a firmware image but 
            //only some channels have input connected

            private bool m_Dither;
            public bool Dither
            {
                get
                {
                    return m_Dither;
                }
                set
                {
                    // While m_sync is true the write goes out even if the value is unchanged.
                    if (value != m_Dither || m_sync)
                    {
                        m_Dither = value;
                        if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                        {
                            if (m_Dither)
                            {
                                m_ReceiverApi.ReceiverApi.RxFpga.Adc.DitherCtrl = 1;
                            }
                            else
                            {
                                m_ReceiverApi.ReceiverApi.RxFpga.Adc.DitherCtrl = 0;
                            }
                            m_ReceiverApi.ReceiverApi.RxFpga.Adc.Apply(true);
                        }
                    }
                }
            }

            public SacqBBIQConfig CurrentConfig
            {
                get
                {
                    return m_Config;
                }
            }

            public int AvailableChannels
            {
                get
                {
                    return m_AvailableChannels;
                }
            }

            public bool[] EnabledChannels
            {
                get
                {
                    return m_EnabledChannels;
                }
            }

            /// <summary>
            /// Encapsulates binding to hardware
            /// </summary>
            public override void Bind(HardwareManager hwMgr)
            {
                m_ReceiverApi = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;
                m_PllLockStatus = hwMgr.GetHardware("BBIQPllLockStatus") as BBIQPllLockStatus;
                m_B2ClockDistribution = hwMgr.GetHardware("BBIQClockDistribution") as B2ClockDistribution;
                m_B2MemoryController = hwMgr.GetHardware("B2MemoryController") as B2MemoryController;

                bh = StatusReporter.Instance;
            }

            /// <summary>
            /// Initialize receiver hardware/firmware devices.
            /// </summary>
            public override void Init()
            {
                // m_sync forces the Dither setter to write to hardware even when the value is
                // unchanged, so the new firmware image gets a known dither state.
                m_sync = true;

                InitHardware();
                InitApi();

                // This must run after InitApi so the receiver API exists; otherwise the write to
                // hardware is skipped.
                Dither = false; //dither always starts with False/Disabled, regardless of what was in the previous FW image

                //limit measurement bw for the 1st acquisition before the configuration
                HwCapabilitiesCalFile hwCapabilitiesCalFile = AlignDataFactory.Instance.GetCalFile("HWCapabilities") as HwCapabilitiesCalFile;
                if (hwCapabilitiesCalFile != null)
                {
                    // The shared capability file is capped at 40 MHz, so later code cannot ask for
                    // more than one channel's widest filter.
                    if (hwCapabilitiesCalFile[HwCapabilitiesCalFile.HwCapabilitiesColumn.MaxBw] > MaxOneChBW) //this includes B2010A
                    {
                        hwCapabilitiesCalFile[HwCapabilitiesCalFile.HwCapabilitiesColumn.MaxBw] = MaxOneChBW;
                    }
                }

                m_sync = false;
            }

            /// <summary>
            /// Initialize receiver hardware devices (only PLL).
            /// </summary>
            public void InitHardware()
            {
                if (m_ReceiverApi != null)
                {
                    // Invalid hardware skips all clock, memory and PLL setup. A null wrapper does
                    // not stop here and fails later when MemorySizeMB is set.
                    if (m_ReceiverApi.ValidHardware == false)
                    {
                        return; 
                    }
                }

                if (m_B2ClockDistribution != null)
                {
                    m_B2ClockDistribution.Initialize();
                }

                // 1024 MB is the default when no memory controller is bound.
                uint memorySizeMB = 1024; //hardware driver will use this to normalize memory availability into clocks used
                if (m_B2MemoryController != null)
                {
                    m_B2MemoryController.SetupMemoryController();
                    m_B2MemoryController.InitMemCtrl();
                    memorySizeMB = (uint)(m_B2MemoryController.AvailableMemoryInMegaBytes);
                }
                m_ReceiverApi.MemorySizeMB = memorySizeMB;

                if (m_ReceiverApi.Calibrator == null)
                {
                    m_ReceiverApi.Calibrator = new BbiqCalibration();
                }

                if (m_ReceiverApi.ReceiverApi == null)
                {
                    m_ReceiverApi.InstantiateReceiverApi(HardwareType.B1500);
                }

                if (m_ReceiverApi.ReceiverApi != null)
                {
                    m_ReceiverApi.ReceiverApi.RxFpga.Initialize();
                    m_ReceiverApi.Wait(200);

                    // Both PLLs are reset before the lock masks are set and before the lock
                    // polling.
                    m_ReceiverApi.ReceiverApi.RxFpga.Command.Write((int)(RxFpga.CommandRegister.Bits.FeldsparPllReset |
                                                             RxFpga.CommandRegister.Bits.LvdsPllReset));
                    m_ReceiverApi.Wait(100);

                    if (m_ReceiverApi.PLLLVDSLatch != null)
                    {
                        if (m_ReceiverApi.PLLLVDSLatch.Bound)
                        {
                            m_ReceiverApi.PLLLVDSLatch.Set((ushort)(RxFpga.PLLLvdsLatchRegister.Bits.PllLvdsLockEnable |
                                                        RxFpga.PLLLvdsLatchRegister.Bits.PllLvdsLockLatch |
                                                        RxFpga.PLLLvdsLatchRegister.Bits.PllLvdsLockMaskFeldspar |
                                                        RxFpga.PLLLvdsLatchRegister.Bits.PllLvdsLockMaskVco |
                                                        RxFpga.PLLLvdsLatchRegister.Bits.PllLvdsLockMaskFpgaLvds |
                                                        RxFpga.PLLLvdsLatchRegister.Bits.PllLvdsLockMaskRef));
                        }
                    }

                    //Wait for Feldspar LVDS PLL to lock
                    bool pllLocked = false;
                    // Each lock wait polls every 100 ms, up to 2500 times, which is about 250
                    // seconds before it throws.
                    const int locksExpected = 2500; //100ms * 2500 = 250 sec
                    for (int i = 0; i < locksExpected; ++i)
                    {
                        int lvdsPLlLockStatus = 0;
                        m_ReceiverApi.Wait(100);

                        // If the lock status objects are missing or unbound, the status stays 0,
                        // so the loop runs its full length and then throws.
                        if (m_PllLockStatus != null)
                        {
                            if (m_PllLockStatus.FeldsparLvdsPllLockStatus != null)
                            {
                                if (m_PllLockStatus.FeldsparLvdsPllLockStatus.Bound)
                                {
                                    m_PllLockStatus.FeldsparLvdsPllLockStatus.Get(ref lvdsPLlLockStatus);
                                }
                            }
                        }

                        if (lvdsPLlLockStatus == 1)
                        {
                            pllLocked = true;
                            break;
                        }
                    }

                    if (!pllLocked)
                    {
                        bh.SetBBIQFeldsparLvdsPllUnlock();
                        throw new Exception("BBIQ Feldspar LVDS PLL failed to lock");
                    }

                    // Ask the receiver to recover the clock from the Feldspar LVDS PLL
                    m_ReceiverApi.ReceiverApi.RxFpga.Command.Write((int)RxFpga.CommandRegister.Bits.RecoverFeldsparClock);
                    m_ReceiverApi.Wait(100);

                    // Set the PLL reset lines low
                    m_ReceiverApi.ReceiverApi.RxFpga.Command.Write((int)(RxFpga.CommandRegister.Bits.ClearPllLvdsRegister |
                                                             RxFpga.CommandRegister.Bits.InvertFpgaLvdsClock)); // Feldspar LVDS PLL should be locked now

                    //Wait for FPGA LVDS PLL to lock
                    pllLocked = false;
                    for (int i = 0; i < locksExpected; ++i)
                    { //100ms * 2500 = 250 sec
                        int lvdsPLlLockStatus = 0;
                        m_ReceiverApi.Wait(100);

                        if (m_PllLockStatus != null)
                        {
                            if (m_PllLockStatus.FpgaLvdsPllLockStatus != null)
                            {
                                if ((m_PllLockStatus.FpgaLvdsPllLockStatus.Bound))
                                {
                                    m_PllLockStatus.FpgaLvdsPllLockStatus.Get(ref lvdsPLlLockStatus);
                                }
                            }
                        }

                        if (lvdsPLlLockStatus == 1)
                        {
                            pllLocked = true;
                            break;
                        }
                    }

                    if (!pllLocked)
                    {
                        bh.SetBBIQFpgaPllUnlock();
                        throw new Exception("BBIQ FPGA PLL failed to lock");
                    }

                    //Now recover the sample clock for acquires
                    m_ReceiverApi.ReceiverApi.RxFpga.Command.Write((int)(RxFpga.CommandRegister.Bits.RecoverSampleClock));

                    int low;
                    int select;
                    int high;
                    bool found = RxFpga.FindMemoryClockEye(m_ReceiverApi.ReceiverApi.IOPort, null, out low, out select, out high);
                    // If no memory clock eye is found, a fixed delay of -40 is applied instead of
                    // stopping.
                    if (!found)
                    {
                        RxFpga.SetMemoryDelay(m_ReceiverApi.ReceiverApi.IOPort, 0, -40);
                    }

                    m_ReceiverApi.ReceiverApi.RxFpga.Command.Write((int)(RxFpga.CommandRegister.Bits.DigitizerDataValid |
                                                               RxFpga.CommandRegister.Bits.MemoryDataValid));
                    // Events raised during setup are cleared so the first capture starts with no
                    // stale flags.
                    m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write((int)RxFpga.EventRegister.Bits.All);
                    m_ReceiverApi.Wait(100);
                }
            } //End-InitHardware

            /// <summary>
            /// Initialize receiver API class instance (contains objects for reading receiver registers).
            /// </summary>
            public void InitApi()
            {
                if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                {
                    // The channel count comes from the driver, and m_EnabledChannels is
                    // reallocated to match it, all false.
                    m_AvailableChannels = m_ReceiverApi.ReceiverApi.Channels.Length;
                    m_EnabledChannels = new bool[m_AvailableChannels];

                    m_ReceiverApi.ReceiverApi.Reset();
                    m_ReceiverApi.ReceiverApi.Configuration = Receiver.Configurations.DigitizerAndIqSystem;
                    m_ReceiverApi.ReceiverApi.DigitalInput = Receiver.DigitalInputs.All;

                    for (int i = 0; i < AvailableChannels; ++i)
                    {
                        // Channel 0 starts on combined input and the other channels start
                        // disabled.
                        if (i == 0)
                        {
                            m_ReceiverApi.ReceiverApi.Channels[i].InputDataSelect = ReceiverChannel.DataSelection.Combined;
                        }
                        else
                        {
                            m_ReceiverApi.ReceiverApi.Channels[i].InputDataSelect = ReceiverChannel.DataSelection.Disabled;
                        }

                        m_ReceiverApi.ReceiverApi.Channels[i].InputFilter.Shape = Filter.FilterShapes.None; //disabled input filter by default
                        m_ReceiverApi.ReceiverApi.Channels[i].BlockSize = 1024;
                        m_ReceiverApi.ReceiverApi.Channels[i].BlocksPerCapture = 1;
                        m_ReceiverApi.ReceiverApi.Channels[i].InputSampleRate = MaxSampleClockRate;
                        m_ReceiverApi.ReceiverApi.Channels[i].SampleRate = MaxSampleClockRate;
                        m_ReceiverApi.ReceiverApi.Channels[i].CenterFrequency = 0;
                        m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Alpha = 0.2;
                        m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Bandwidth = 0.8;
                        m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Shape = Filter.FilterShapes.None;
                        m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.TapCount = 256;
                        m_ReceiverApi.ReceiverApi.Channels[i].OutputDataType = ReceiverChannel.DataTypes.Combined;
                        m_ReceiverApi.ReceiverApi.Channels[i].TriggerSource = ReceiverChannel.TriggerSources.Internal;
                    }

                    m_ReceiverApi.ReceiverApi.Apply(true);

                    // The receiver is left stopped after the defaults are applied, so a capture
                    // runs only after Start.
                    m_ReceiverApi.ReceiverApi.Stop();
                }
            }

            /// <summary>
            /// Stop acquisitions and disable the 100 MHz clock.
            /// </summary>
            public void ShutDownHardware()
            {
                // Acquisitions are stopped before the 100 MHz clock is turned off.
                Stop();
                if (m_B2ClockDistribution != null)
                {
                    m_B2ClockDistribution.Disable100MHzClock();
                }
            }

            /// <summary>
            /// Configure receiver FW.
            /// </summary>
            public bool SetupReceiver(SacqBBIQConfig config)
            {
                bool configSet = false;

                if (m_ReceiverApi != null)
                {
                    if (m_ReceiverApi.ReceiverApi != null)
                    {
                        // The config must have at least one entry per hardware channel. Entries
                        // beyond the channel count are ignored.
                        if (AvailableChannels <= config.ReceiverChannelConfigArray.Length) //we can only set for the channels that exist
                        {
                            // The overrange events are cleared before the new setup so an overload
                            // flag from the previous capture is not reported against this one.
                            m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write((int)(RxFpga.EventRegister.Bits.ChannelBlock3Overrange | RxFpga.EventRegister.Bits.ChannelBlock2Overrange));

                            // The config is stored before any hardware writes, so CurrentConfig
                            // holds this config even if a later write throws.
                            SetCurrentConfig(config);

                            m_ReceiverApi.ReceiverApi.Configuration = Receiver.Configurations.DigitizerAndIqSystem;
                            m_ReceiverApi.ReceiverApi.DigitalInput = Receiver.DigitalInputs.All;

                            for (int i = 0; i < AvailableChannels; ++i)
                            {
                                SetupReceiverInput(config.ReceiverChannelConfigArray[i].ChannelDataInput, i);

                                #region AQNU22605

                                // if ADC Direct mode is on, we need to limit the sample rate that is passed to the driver.
                                // If the sample rate is set to zero, the driver returns 0
                                // for the Acquired Sample Rate which the app uses in computations.
                                // The user can still input 0 for the sample rate (it will lead to 0 spans), but we
                                // pass this "limited" value to the driver to prevent any possible arithmetic errors
                                // in the driver.
                                m_ReceiverApi.ReceiverApi.Channels[i].SampleRate = LimitSampleRate(config.ReceiverChannelConfigArray[i].SampleRate,
                            		config.AdcDirect);
                                // end AQNU22605

                                #endregion
                                m_ReceiverApi.ReceiverApi.Channels[i].InputSampleRate = MaxSampleClockRate; //always 100MHz in hw
                                m_ReceiverApi.ReceiverApi.Channels[i].InputFilter.Shape = Filter.FilterShapes.None;

                                // The block size is limited only after SampleRate is written,
                                // because the even-length rule depends on that rate.
                                m_ReceiverApi.ReceiverApi.Channels[i].BlockSize = LimitAcquiredPoints(config.ReceiverChannelConfigArray[i],
                                    m_ReceiverApi.ReceiverApi.Channels[i].SampleRate);

                                m_ReceiverApi.ReceiverApi.Channels[i].BlocksPerCapture =
                                        config.ReceiverChannelConfigArray[i].BlocksPerCapture;

                                m_ReceiverApi.ReceiverApi.Channels[i].CenterFrequency = config.ReceiverChannelConfigArray[i].CenterFrequency;
                                m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Alpha = config.ReceiverChannelConfigArray[i].ChannelFilterAlpha;
                                m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Bandwidth = config.ReceiverChannelConfigArray[i].ChannelFilterBandwidth;
                                m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Shape = ReceiverApiWrapper.GetFilterShapeSetting(
                                    config.ReceiverChannelConfigArray[i].ChannelFilterShape);
                                m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.TapCount = config.ReceiverChannelConfigArray[i].ChannelFilterTapCount;
                                m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Mode = config.ReceiverChannelConfigArray[i].ChannelFilterMode;

                                // Custom filters take their delay and taps from the config; for
                                // None the delay is left as it is.
                                if (config.ReceiverChannelConfigArray[i].ChannelFilterShape == ChannelFilterShapeEnum.Custom)
                                {
                                    m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Delay = config.ReceiverChannelConfigArray[i].ChannelFilterDelay;
                                    m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.SetCustomFilterTaps(config.ReceiverChannelConfigArray[i].ChannelFilterTaps);
                                }
                                else if (config.ReceiverChannelConfigArray[i].ChannelFilterShape != ChannelFilterShapeEnum.None)
                                {
                                    //use pre-defined B40 filter types and set the filter delay appropriately
                                    m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.Delay = 
                                        m_ReceiverApi.ReceiverApi.Channels[i].ChannelFilter.TapCount / 2;
                                }

                                SetupReceiverOutput(config.ReceiverChannelConfigArray[i].OutputDataType, i);

                                // If the number of points is odd, "unpacking" the 32 bit words yields
                                // Feldspar garbage.  Set the data sample size to 16 bits here,
                                // so the FW will "unpack" the words correctly.
                                m_ReceiverApi.ReceiverApi.Channels[i].DataSampleSize = ReceiverChannel.DataSizes.SixteenBit;
                                // The packing test uses the limited sample rate written to the
                                // channel just above, not the rate in the config, so AdcDirect
                                // always counts as 100 MHz.
                                if (BitPacking32Bits(config.ReceiverChannelConfigArray[i], m_ReceiverApi.ReceiverApi.Channels[i].SampleRate))
                                {
                                    m_ReceiverApi.ReceiverApi.Channels[i].DataSampleSize = ReceiverChannel.DataSizes.ThirtyTwoBit;
                                }

                                // Deep captures turn off automatic output; the data stays in
                                // memory until StartDataOutput or ReadData asks for it.
                                m_ReceiverApi.ReceiverApi.Channels[i].AutoDataOutput = !config.ReceiverChannelConfigArray[i].DeepCapture;
                            }

                            if (config.AdcDirect == true)
                            {
                                m_ReceiverApi.ReceiverApi.Options = ReceiverOptions.AdcDirect; //for adc testing, bypass input filter and dsp
                            }
                            else
                            {
                                m_ReceiverApi.ReceiverApi.Options = ReceiverOptions.None; //clear for normal operation
                            }
                            configSet = true;
                        }
                    }

                    return configSet;
                }

                return false;
            }

            /// <summary>
            /// Start acquisitions.
            /// </summary>
            public bool ApplySetup(SacqBBIQConfig config)
            {
                bool applied = false;

                if (m_ReceiverApi != null)
                {
                    if (m_ReceiverApi.ReceiverApi != null)
                    {
                        try
                        {
                            if (config.SynchUpReceiver)
                            {
                                // Apply runs only when SynchUpReceiver is true; otherwise the
                                // method changes no hardware and still returns true.
                                m_ReceiverApi.ReceiverApi.Apply(config.SynchUpReceiver);
                                // A sync pulse is sent only when the holdoff is zero; channel 0
                                // gets the digitizer sync, and every other enabled channel gets
                                // the Channel1 sync.
                                for (int i = 0; i < m_EnabledChannels.Length; ++i)
                                {
                                    //only pulse for the enabled channels and for the triggered holdoffs means that there is no trigger, so it can start
                                    if (m_EnabledChannels[i] && config.TriggerConfig.TriggerHoldoff == 0)
                                    {
                                        if (i == 0)
                                        {
                                            m_ReceiverApi.ReceiverApi.RxFpga.Control.Pulse(RxFpga.ControlRegister.Bits.DigitizerSynch);
                                        }
                                        else
                                        {
                                            m_ReceiverApi.ReceiverApi.RxFpga.Control.Pulse(RxFpga.ControlRegister.Bits.Channel1Synch);
                                        }
                                    }
                                }
                            }

                            applied = true;
                        }
                        catch (Exception)
                        {
                            applied = false;
                        }
                    }
                }

                return applied;
            }

            /// <summary>
            /// Start acquisitions from the ReceiverApi class instance.
            /// </summary>
            public void Start()
            {
                if (m_ReceiverApi != null)
                {
                    if (m_ReceiverApi.ReceiverApi != null)
                    {
                        m_ReceiverApi.ReceiverApi.Start();
                    }
                }
            }

            /// <summary>
            /// Stop acquisitions from the ReceiverApi class instance.
            /// </summary>
            public void Stop()
            {
                if (m_ReceiverApi != null)
                {
                    if (m_ReceiverApi.ReceiverApi != null)
                    {
                        m_ReceiverApi.ReceiverApi.Stop();
                    }
                }
            }

            /// <summary>
            /// Obtain data from receiver.
            /// </summary>
            public bool GetData(int channel, SacqReceiverChannelResult output, AbortHandler abortHandler)
            {
                bool data = false;

                if (m_ReceiverApi != null)
                {
                    if (m_ReceiverApi.ReceiverApi != null)
                    {
                        // Deep captures only wait for the completion event here; the samples are
                        // read later through ReadData or DataRead.
                        if (CurrentConfig.ReceiverChannelConfigArray[channel].DeepCapture == true)
                        {
                            data = VerifyCaptureComplete(channel, abortHandler);
                        }
                        else
                        {
                            //for a real time capture the (capture/playback) data is already in memory, it is not being written to memory
                            //so dont wait for complete, just read back the data since it is in memory
                            bool overrangeDetected = false;
                            bool aborted = false;

                            try
                            {
                                using (DriverPortContext driverPortContext = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                                {

                                    switch (output.ReceiverSignal.Data.DataType)
                                    {
                                        case DataType.Doubles:
                                            {
                                                ArraySegment<double> arraySegment =
                                                    new ArraySegment<double>((double[])output.ReceiverSignal.Data.Buffer,
                                                                                output.ReceiverSignal.Data.Offset, output.ReceiverSignal.Data.Length);

                                                //the driver protects against this occuring, but if we call GetData to abort a capture(sweep in this case)
                                                //then the GetData call itself will return an "aborted" ariable, so to prevent the Abort from causing an exception
                                                //all together, always check for abortevent().iseventSet()
                                                m_ReceiverApi.ReceiverApi.GetData(channel, arraySegment,
                                                                                    out overrangeDetected,
                                                                                    CurrentConfig.ReceiverChannelConfigArray[channel].GainCompensation,
                                                                                    Timeout.Infinite,
                                                                                    abortHandler.getAbortEvent(ref aborted)); //should never timeout...

                                                break;
                                            }
                                        case DataType.Floats:
                                            {
                                                ArraySegment<float> arraySegment =
                                                    new ArraySegment<float>((float[])output.ReceiverSignal.Data.Buffer,
                                                                                output.ReceiverSignal.Data.Offset, output.ReceiverSignal.Data.Length);

                                                //the driver protects against this occuring, but if we call GetData to abort a capture(sweep in this case)
                                                //then the GetData call itself will return an "aborted" ariable, so to prevent the Abort from causing an exception
                                                //all together, always check for abortevent().iseventSet()
                                                m_ReceiverApi.ReceiverApi.GetData(channel, arraySegment,
                                                                                    out overrangeDetected,
                                                                                    CurrentConfig.ReceiverChannelConfigArray[channel].GainCompensation,
                                                                                    Timeout.Infinite,
                                                                                    abortHandler.getAbortEvent(ref aborted)); //should never timeout...

                                                break;
                                            }
                                        default:
                                            throw new Exception("B2Receiver::GetData() - Signal buffer data type is unsupported. Use double or float");
                                    }
                                }
                            }
                            finally
                            {
                                abortHandler.releaseAbortEvent();
                            }

                            // On abort the method returns false and leaves SamplePeriod and
                            // OverLoadDetected unchanged.
                            if (!aborted)
                            {
                                data = true;
                                // SamplePeriod is derived from the output sample rate, e.g. 25 MHz
                                // gives 40 ns.
                                output.ReceiverSignal.SamplePeriod = 1.0 / output.SampleRate;
                                output.OverLoadDetected = overrangeDetected;
                            }
                        }
                    }
                }

                return data;
            }

            /// <summary>
            /// Start reading data from memory.
            /// </summary>
            public int StartDataOutput(int channel, int offset, int length)
            {
                int lengthToRead = length;
                // Need to have 32 bits of data, but there are an odd number of samples to acquire
                // so acquire one more sample
                if (lengthToRead % 2 != 0 && m_ReceiverApi.ReceiverApi.Channels[channel].DataSampleSize == ReceiverChannel.DataSizes.ThirtyTwoBit)
                {
                    ++lengthToRead;
                }
                m_ReceiverApi.ReceiverApi.StartDataOutput(channel, offset, lengthToRead);

                // The FW needs to calculate the correct memory addresses, so
                // it needs to know the length we bumped too. Return the length we are expecting.
                return lengthToRead;
            }

            /// <summary>
            /// The receiver position operator works in time scope as data is returned in (I,Q)(I,Q) pairs.  
            /// Data is not retrievable in I I Q Q I I Q Q format.  Use the physics IqDataPair utility class to
            /// find (I,Q) pairs in (I,Q)(I,Q) streams as well as to remove (I,Q) offsets.
            /// </summary>
            public void DataRead(int channel, double[] buffer, int length, AbortHandler abortHandler)
            {
                // The overrange flag read here is thrown away; overload is judged by the caller.
                bool overRangeDetected = false; //use the overrange detection from the App layer, not in terms of this data collection
                bool aborted = false;

                try
                {
                    using (DriverPortContext driverPortContext = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                    {
                        // The driver provides the gain compensation - it is implemented in software
                        // not the DSP
                        m_ReceiverApi.ReceiverApi.GetData(channel, buffer,
                                                            out overRangeDetected,
                                                            m_Config.ReceiverChannelConfigArray[channel].GainCompensation,
                                                            Timeout.Infinite,
                                                            abortHandler.getAbortEvent(ref aborted));
                    }
                }
                finally
                {
                    abortHandler.releaseAbortEvent();
                }
            }

            /// <summary>
            /// The receiver position operator works in time scope as data is returned in (I,Q)(I,Q) pairs.  
            /// Data is not retrievable in I I Q Q I I Q Q format.  Use the physics IqDataPair utility class to
            /// find (I,Q) pairs in (I,Q)(I,Q) streams as well as to remove (I,Q) offsets.
            /// </summary>
            public void DataReadFloat(int channel, float[] buffer, int length, AbortHandler abortHandler)
            {
                bool overRangeDetected = false; //use the overrange detection from the App layer, not in terms of this data collection
                bool aborted = false;

                try
                {
                    using (DriverPortContext driverPortContext = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                    {
                        // The driver provides the gain compensation - it is implemented in software
                        // not the DSP
                        m_ReceiverApi.ReceiverApi.GetData(channel, buffer,
                                                            out overRangeDetected,
                                                            m_Config.ReceiverChannelConfigArray[channel].GainCompensation,
                                                            Timeout.Infinite,
                                                            abortHandler.getAbortEvent(ref aborted));
                    }
                }
                finally
                {
                    abortHandler.releaseAbortEvent();
                }
            }

            public bool VerifyCaptureComplete(int channel, AbortHandler abortHandler)
            {
                bool sweepVerified = false;
                bool aborted = false;

                if (m_ReceiverApi != null)
                {
                    ReceiverEvents measurementCompleteFlag;
                    // Channel 0 waits for the digitizer completion event, and every other channel
                    // waits for the I/Q event.
                    if (channel == 0)
                    {
                        measurementCompleteFlag = ReceiverEvents.DigitizerMeasurementComplete;
                    }
                    else
                    {
                        measurementCompleteFlag = ReceiverEvents.IandQMeasurementComplete;
                    }

                    try
                    {
                        m_ReceiverApi.ReceiverApi.WaitForEvent(
                            measurementCompleteFlag,
                            NativeDefinitions.Win32ApiConstants.Infinite,
                            abortHandler.getAbortEvent(ref aborted));

                        sweepVerified = true;
                    }
                    catch (Agilent.CommonBaseband.HWControl.AbortException)
                    {
                    }
                    catch (Agilent.CommonBaseband.HWControl.TimeoutException)
                    {
                    }
                    catch
                    {
                    }
                    finally
                    {
                        abortHandler.releaseAbortEvent();
                    }
                }

                return sweepVerified;
            }

            /// <summary>
            /// Read data from memory at the specified memory location (use with caution).
            /// </summary>
            public void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
            {
                bool overRangeDetected = false;

                // For Odd numbers, acquire one more sample from memory and only send back the odd size value to the
                // client/caller.  This allows the data read back from memory to be formatted properly for
                // use by the hardware FFTs (designed for I and Q interleaved sets).
                bool odd = (settings.Length % 2 != 0);
                bool noError = true;

                ReceiverChannel.DataSizes length = m_ReceiverApi.ReceiverApi.Channels[settings.Channel].DataSampleSize;
                // With 32-bit packing one int holds one sample; with 16-bit packing two ints are
                // reserved per sample, so 1000 samples need a 2000-int segment.
                int dataOutSizeFactor = (length == ReceiverChannel.DataSizes.ThirtyTwoBit) ? 1 : 2;
                // For an odd Length with 32-bit packing, one extra sample is read so the packed
                // words stay whole; e.g. Length 1001 reads 1002 samples, and SamplesRead reports
                // 1002.
                long lengthRead = (odd && length == ReceiverChannel.DataSizes.ThirtyTwoBit) ? settings.Length + 1 : settings.Length;
                try
                {
                    ArraySegmentEx<int> mSeg = MemoryManager.GetSegmentInt((int)lengthRead * dataOutSizeFactor);
                    ArraySegment<int> buffer = new ArraySegment<int>(mSeg.InnerArray(), mSeg.InnerLowerBound, mSeg.Count);

                    using (DriverPortContext driverPortContext = new DriverPortContext(m_ReceiverApi.DevicePort, settings.AbortHandler))
                    {
                        // The FW needs to calculate the correct memory addresses, so
                        // it needs to know the length we bumped too.
                        if (settings.CaptureSettings != null)
                        {
                            m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel, settings.CaptureSettings,
                                                                      unchecked((int)settings.Offset), unchecked((int)lengthRead));
                        }
                        else
                        {
                            m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel,
                                                                  unchecked((int)settings.Offset), unchecked((int)lengthRead));
                        }

                        bool aborted = false;
                        m_ReceiverApi.ReceiverApi.GetRawData(settings.Channel, buffer,
                                                         NativeDefinitions.Win32ApiConstants.Infinite, settings.AbortHandler.getAbortEvent(ref aborted));

                        // The output buffer type is matched exactly with GetType, so a subclass or
                        // another array type falls through to the unsupported branch.
                        if (settings.OutputBuffer.GetType().Equals(typeof(double[])))
                        {
                            ArraySegment<double> sigData = new ArraySegment<double>((double[])settings.OutputBuffer);
                            ReceiverChannel.ScaleData(
                                buffer,
                                sigData,
                                ReceiverChannel.DataTypes.Combined,
                                length,
                                settings.GainCompensation,
                                ref overRangeDetected);
                        }
                        else if (settings.OutputBuffer.GetType().Equals(typeof(float[])))
                        {
                            ArraySegment<float> sigData = new ArraySegment<float>((float[])settings.OutputBuffer);
                            ReceiverChannel.ScaleData(
                                buffer,
                                sigData,
                                ReceiverChannel.DataTypes.Combined,
                                length,
                                settings.GainCompensation,
                                ref overRangeDetected);
                        }
                        else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<double>)))
                        {
                            ArraySegment<double> sigData = new ArraySegment<double>(((ArraySegmentEx<double>)settings.OutputBuffer).InnerArray(),
                                                                                ((ArraySegmentEx<double>)settings.OutputBuffer).InnerLowerBound,
                                                                                ((ArraySegmentEx<double>)settings.OutputBuffer).Count);
                            ReceiverChannel.ScaleData(
                                buffer,
                                sigData,
                                ReceiverChannel.DataTypes.Combined,
                                length,
                                settings.GainCompensation,
                                ref overRangeDetected);
                        }
                        else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<float>)))
                        {
                            ArraySegment<float> sigData = new ArraySegment<float>(((ArraySegmentEx<float>)settings.OutputBuffer).InnerArray(),
                                                                                ((ArraySegmentEx<float>)settings.OutputBuffer).InnerLowerBound,
                                                                                ((ArraySegmentEx<float>)settings.OutputBuffer).Count);
                            ReceiverChannel.ScaleData(
                                buffer,
                                sigData,
                                ReceiverChannel.DataTypes.Combined,
                                length,
                                settings.GainCompensation,
                                ref overRangeDetected);
                        }
                        else
                        {
                            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical,
                                "B2Receiver::ReadData() - Output buffer data type is not supported");
                            noError = false;
                        }
                    }
                }
                catch (Exception ee)
                {
                    PhysicsTrace.TraceException("", ee);
                    noError = false;
                }
                finally
                {
                    // The abort event is released in the finally block, so it is released even
                    // when the read or the scaling throws.
                    settings.AbortHandler.releaseAbortEvent();
                    if (noError)
                    {
                        // Results are written only when no exception was caught and the output
                        // buffer type was recognised; otherwise SamplesRead and OverRange keep
                        // their previous values.
                        results.SamplesRead = lengthRead;
                        results.OverRange = overRangeDetected;
                    }
                }
            }

            /// <summary>
            /// Make sample rate equal to receiver 100MHz sample rate when adc direct is enabled, otherwise pass the sample rate the user set.
            /// </summary>
            public double LimitSampleRate(double sampleRate, bool adcDirect)
            {
                double limitedSampleRate = sampleRate;

                // Rates above 100 MHz are clamped to 100 MHz, and AdcDirect forces 100 MHz
                // whatever the request; lower rates, zero included, pass through unchanged.
                if (sampleRate > MaxSampleClockRate || adcDirect == true)
                {
                    limitedSampleRate = MaxSampleClockRate;
                }

                return limitedSampleRate;
            }

            /// <summary>
            /// Set/enforce even number of samples collected in deep captures 
            /// to meet the 32-bit packing rule.
            /// </summary>
            public int LimitAcquiredPoints(SacqReceiverChannelConfig config, double actualSampleRate)
            {
                //This enforcement should only happen when 32-bit packing is used in Deep Capture: AQNU07640
                //This mode necessitates that the FW collects the unpacked data in the bit32 format, which sets
                //the min trigger length to 2 samples total see: AQNU07920

                int lengthToCollect = config.BlockSize;

                // Only when 32-bit packing applies is an odd block size rounded up, e.g. 1001
                // becomes 1002; 16-bit packing keeps odd sizes.
                if (BitPacking32Bits(config, actualSampleRate) &&
                    lengthToCollect % 2 != 0)
                {
                    ++lengthToCollect;
                }

                // A block size of zero becomes 2 because the firmware needs at least two samples
                // per trigger in this mode.
                if (lengthToCollect == 0)
                {
                    lengthToCollect = 2;
                }

                return lengthToCollect;
            }

            /// <summary>
            /// Determines if you want to use 16-bit packing mode or 32-bit packing mode. 16-bit packing mode is default.
            /// 32-bit packing mode is used only for deep captures, either when the sample rate is greater than
            /// half of the maximum sample clock rate or when 32-bit packing is requested.
            /// </summary>
            public bool BitPacking32Bits(SacqReceiverChannelConfig config, double actualSampleRate)
            {
                // 32-bit packing needs DeepCapture to be true; then it is used above 50 MHz (half
                // of 100 MHz) or when Bits32 is requested, e.g. 60 MHz gives true and 40 MHz gives
                // false unless Bits32 is set.
                bool bitPacking32 = config.DeepCapture && (actualSampleRate > (MaxSampleClockRate / 2.0) || config.BitPacking == CaptureBitPackingEnum.Bits32);
                return bitPacking32;
            }

            /////////////////////////////////////////////////////////////////////////////////
            /// Private Members
            /////////////////////////////////////////////////////////////////////////////////

            /// <summary>
            /// Proportion of the passed in BBIQ config that is needed by the receiver
            /// </summary>
            private void SetupReceiverInput(InputModeEnum inputType, int index)
            {
                // Unknown input modes fall back to Combined, which marks the channel as enabled.
                ReceiverChannel.DataSelection channelInputSelect = ReceiverChannel.DataSelection.Combined;
                switch (inputType)
                {
                    case InputModeEnum.Disabled: channelInputSelect = ReceiverChannel.DataSelection.Disabled; break;
                    case InputModeEnum.Separate_Channel_1: channelInputSelect = ReceiverChannel.DataSelection.ChannelOne; break;
                    case InputModeEnum.Separate_Channel_2: channelInputSelect = ReceiverChannel.DataSelection.ChannelTwo; break;
                    case InputModeEnum.Combine:
                    default: channelInputSelect = ReceiverChannel.DataSelection.Combined; break;
                }

                if (m_ReceiverApi != null)
                {
                    if (m_ReceiverApi.ReceiverApi != null)
                    {
                        m_ReceiverApi.ReceiverApi.Channels[index].InputDataSelect = channelInputSelect;
                    }
                }

                // m_EnabledChannels decides which channels ApplySetup pulses, so it must stay in
                // step with the input select.
                if (channelInputSelect != ReceiverChannel.DataSelection.Disabled)
                {
                    m_EnabledChannels[index] = true;
                }
                else
                {
                    m_EnabledChannels[index] = false;
                }
            }
            /// <summary>
            /// Proportion of the passed in BBIQ config that is needed by the receiver
            /// </summary>
            private void SetupReceiverOutput(OutputDataTypeEnum outputType, int index)
            {
                ReceiverChannel.DataTypes dataType = ReceiverChannel.DataTypes.Combined;
                switch (outputType)
                {
                    case OutputDataTypeEnum.ComplexIQ: dataType = ReceiverChannel.DataTypes.Complex; break;
                    case OutputDataTypeEnum.SeperateIQ: dataType = ReceiverChannel.DataTypes.ChannelsIandQ; break;
                    case OutputDataTypeEnum.Real: dataType = ReceiverChannel.DataTypes.Combined; break;
                    // Unknown output types fall back to Combined, the same as Real.
                    default: dataType = ReceiverChannel.DataTypes.Combined; break;
                }

                if (m_ReceiverApi != null)
                {
                    if (m_ReceiverApi.ReceiverApi != null)
                    {
                        m_ReceiverApi.ReceiverApi.Channels[index].OutputDataType = dataType;
                    }
                }
            }

            /// <summary>
            /// <see cref="CurrentConfig"/>
            /// </summary>
            private void SetCurrentConfig(SacqBBIQConfig arg)
            {
                this.m_Config = arg;
            }
        }
    }
}
