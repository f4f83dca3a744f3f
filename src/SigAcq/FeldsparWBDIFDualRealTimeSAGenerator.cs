/*
 * Runs real-time spectrum acquisitions over every receiver of a dual digital-IF path and merges
 * each receiver's histogram, spectrum, spectrogram and power-vs-time data into shared result
 * buffers. Bind and Init must run first: they fetch the trigger and size the per-receiver counter
 * arrays. LateConfigure then resets those counters and programs trigger timing. Each data loop
 * decides whether to re-arm, re-verifies and timestamps the trigger, waits on buffer-swap events
 * or a persistence timer, and pulls data in parallel per receiver. Hardware swap counters are
 * extended past register wraps and carried across re-arms, so slice numbers keep rising for the
 * whole capture; ReadData plays back stored slices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Agilent.Physics;
using Agilent.Physics.Errors;
using Agilent.Physics.LogicalHardware;
using Agilent.Physics.IFLogicalHardware;
using Agilent.Physics.Timing;
using Agilent.Physics.LogicalHardware.Signals;
using Agilent.Physics.HardwareCapabilities;
using Agilent.Common.Hardware;
using Agilent.Common.MemoryManager;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.Cal;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.IQPairs;
using Agilent.SAPhysics.RealTimeSA;
using Agilent.SAPhysics.Hardware;
using Agilent.SAPhysics.Traces;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.HWControl.RTSA;

namespace HADS.SigAcq
    {
    /// <summary>
    /// Works across every entry of the inherited m_FeldsparWBDIFReceiver list. Receiver 0 is the
    /// reference for sample rate, swap mode, trigger time and gain compensation, while counters and
    /// data are kept per receiver. Several paths index receivers 0 and 1 directly, so two receivers
    /// are expected.
    /// </summary>
    public class FeldsparWBDIFDualRealTimeSAGenerator : FeldsparWBDIFDualIQGenerator
        {
        /// <summary>
        /// Limit that ReadSwapCounter checks each spectrogram and PvT rollover count against after
        /// incrementing it; a count above this value is set back to zero.
        /// </summary>
        private const long MAX_ROLLOVERS = 0xFFFFFFFFFF;

        /// <summary>
        /// Created anew by AutoRetrieval whenever spectrogram or PvT is active, holding the
        /// frequency-bin layout of that retrieval. CurrentCaptureInfo appends one entry per
        /// receiver to this object on each call and returns it, so AutoRetrieval must have built it
        /// first.
        /// </summary>
        private RealTimeSADualCaptureInfo m_RealTimeSACaptureInfo;

        // Sig Acq Config
        private SacqRealTimeSAConfig m_RealTimeSAConfig;

        // Sig Acq Results
        private SacqRealTimeSAResult m_RealTimeSAResult;

        /// <summary>
        /// Toggles between 0 and 1 on each AutoRetrieval and is set back to 0 by SetupReceiver.
        /// </summary>
        private int m_WhichFFTBuffer;

        /// <summary>
        /// Read by FinishTriggerSetup: when true, each receiver gets its gain compensation and a
        /// video shift; when false, each receiver gets m_DebugLinearOffset as its linear
        /// multiplier, a zero gain shift and a zero video shift. The constructor sets it to true.
        /// </summary>
        private bool m_ApplyCorrectionGainOffset;

        /// <summary>
        /// Linear multiplier written to every receiver's RTSA settings only while correction gain
        /// offset is off.
        /// </summary>
        private double m_DebugLinearOffset;

        /// <summary>
        /// Exists only in manual-swap mode. VerifyNextTrigger creates it and
        /// WaitForAcquisitionComplete waits on it; DoneWithHw disposes it under a lock on this
        /// object and sets it to null.
        /// </summary>
        private IntervalTimer m_PersistenceTimer;

        /// <summary>
        /// Slice index at which the current trigger's slices begin. LateConfigure seeds it from
        /// SpectrogramCaptureOffset and each re-arm advances it by UpdatesPerTrigger. It serves as
        /// the key for slice timestamps and the start offset for StartRTSASpectrogramIO, so it must
        /// move in step with m_PreviousSwaps.
        /// </summary>
        private long m_CaptureOffset;

        /// <summary>
        /// Per-receiver spectrogram swap count since the last restart, extended past register
        /// wraps: the register value plus 8388608 for each wrap detected.
        /// </summary>
        private long[] m_SwapNumber;
        /// <summary>
        /// Slices gathered under earlier triggers, per receiver. A re-arm restarts the hardware
        /// counters, so GetSwapNumber and GetPvTSwapNumber add this value to keep slice numbers
        /// rising across triggers.
        /// </summary>
        private long[] m_PreviousSwaps;
        private long[] m_PvTSwapNumber;
        /// <summary>
        /// Last raw register readings per receiver. A new reading smaller than the stored one is
        /// counted as a wrap.
        /// </summary>
        private long[] m_LastSwapRegNumber;
        private long[] m_LastPvTSwapRegNumber;
        /// <summary>
        /// Number of register wraps seen per receiver; zeroed by LateConfigure and by every re-arm.
        /// </summary>
        private uint[] m_SwapNumberRollCount;
        private uint[] m_PvTSwapNumberRollCount;
        /// <summary>
        /// Set when a re-arm or a later FMT poll happens. VerifyNextTrigger then verifies again,
        /// records a fresh slice time at m_CaptureOffset, and clears the flag.
        /// </summary>
        private bool   m_TriggerVerifyNeeded;

        /// <summary>
        /// Must be set before FinishTriggerSetup runs for the choice to reach the receivers.
        /// </summary>
        public bool ApplyCorrectionGainOffset
            {
            get { return m_ApplyCorrectionGainOffset; }
            set { m_ApplyCorrectionGainOffset = value; }
            }

        public double DebugLinearOffset
            {
            get { return m_DebugLinearOffset; }
            set { m_DebugLinearOffset = value; }
            }

        #region Protected Properties

        /// <summary>
        /// Reference to the config for this acquisition.
        /// </summary>
        protected override SacqIQConfig IQConfig { get { return m_RealTimeSAConfig; } }

        /// <summary>
        /// Same as IQConfig but a reference to the result for this acquisition.
        /// </summary>
        protected override SacqIQResult IQResult { get { return m_RealTimeSAResult; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Correction defaults to on. The counter arrays are left null until Init, and the
        /// persistence timer until VerifyNextTrigger.
        /// </summary>
        public FeldsparWBDIFDualRealTimeSAGenerator()
            {
            m_ApplyCorrectionGainOffset = true;
            m_PersistenceTimer = null;
            }

        public override void Bind(HardwareManager hwMgr)
            {
            // Base binding comes first; ReBind then replaces the trigger reference with the
            // RTSA-specific one.
            base.Bind(hwMgr);
            ReBind(hwMgr);
            }

        /// <summary>
        /// Gets a reference to all the hardware logicals it needs
        /// </summary>
        /// <param name="hwMgr"></param>
        public override bool ReBind(HardwareManager hwMgr)
            {
            base.ReBind(hwMgr);

            // The "as" cast leaves the trigger null when the hardware manager has no entry under
            // this name or the entry is of another type.
            m_FeldsparWBDIFTrigger = hwMgr.GetHardware("FeldsparWBDIFRealTimeSADualTrigger") as FeldsparWBDIFTrigger;

            return false;
            }

        /// <summary>
        /// Initializes the object
        /// </summary>
        public override void Init()
            {
            base.Init();

            // The arrays are sized by receiver count. With no receiver list they stay null, and
            // every later method that indexes them would fail, so Init must run after the
            // receivers are bound.
            if (m_FeldsparWBDIFReceiver != null)
                {
                m_SwapNumber = new long[m_FeldsparWBDIFReceiver.Count];
                m_PreviousSwaps = new long[m_FeldsparWBDIFReceiver.Count];
                m_PvTSwapNumber = new long[m_FeldsparWBDIFReceiver.Count];
                m_LastSwapRegNumber = new long[m_FeldsparWBDIFReceiver.Count];
                m_LastPvTSwapRegNumber = new long[m_FeldsparWBDIFReceiver.Count];
                m_SwapNumberRollCount = new uint[m_FeldsparWBDIFReceiver.Count];
                m_PvTSwapNumberRollCount = new uint[m_FeldsparWBDIFReceiver.Count];
                }
            }

        /// <summary>
        /// Returns whether the configuration is supported by the generator.
        /// </summary>
        /// <param name="config">Type of measurement request</param>
        /// <returns>True: configuration supported, False: not supported</returns>
        public override bool SupportedAcquisition(SacqBaseConfig config)
            {
            // Only real-time SA requests on the DIF path are accepted; any other request type or
            // IF type returns false.
            if ((config.SacqReqType == SacqReqTypes.RealTimeSAAcq) && (config.IFType == IFTypes.DIF))
                {
                return true;
                }
            return false;
            }

        /// <summary>
        /// Tells the acq what's coming.  Allows setups to do some global setup prior to the sweep 
        /// starting.
        /// </summary>
        /// <param name="config">Current acquisition request</param>
        /// <param name="result">Acquisition result</param>
        /// <returns>True: success, False: otherwise</returns>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
            {
            // Configs of any other type skip the capability lookup and go straight to the base
            // preview.
            SacqRealTimeSAConfig realTimeSAConfig = config as SacqRealTimeSAConfig;

            if (realTimeSAConfig != null)
                {
                // Get DifCapabilities for the given extendFlatness setting.
                DifCapabilitiesSpecifier specifier = new DifCapabilitiesSpecifier(IFTypes.DIF,
                                                                                  realTimeSAConfig.ExtendIfFlatness);

                DifCapabilitiesContainer capabilities = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(specifier);

                // The maximum RBW is looked up from the capabilities for the config's flatness
                // setting, so the base preview already sees the limit; SetupReceiver repeats the
                // same lookup.
                realTimeSAConfig.MaxRBWSetting = capabilities.MaxRTSARBW;
                }
            return base.PreviewSetupData(config, result);
            }  // end PreviewSetupData


        /// <summary>
        /// Overloads the PreviewConfigure to set any configuration AFTER the 0th loop into hardware
        /// For example, if the code needs a chirp at the beginning that it may not have at the end,
        /// you could do whatever setup for the next chirp there
        /// </summary>
        /// <param name="config"></param>
        /// <param name="result"></param>
        /// <param name="loopCount"></param>
        /// <returns></returns>
        public override bool NextConfigure(SacqBaseConfig config, SacqBaseResult result, int loopCount)
            {
            bool succeeded = true;

            try
                {
                // Loop 0 is left alone here. For later loops SetConfig hard-casts the config, so a
                // config of the wrong type throws InvalidCastException, which is caught and
                // reported as false.
                if (loopCount > 0)
                    {
                    SetConfig(config);
                    }
                }
            catch (InvalidCastException)
                {
                succeeded = false;
                }

            return succeeded;
            }  // end NextConfigure


        public override bool LateConfigure(AbortHandler abortHandler)
            {
            int i;

            // Stale histogram data from a previous run is flushed before the counters restart.
            if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                {
                for (i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                    {
                    m_FeldsparWBDIFReceiver[i].FlushRTSABuffers(m_RealTimeSAResult, abortHandler);
                    }
                }

            m_CaptureOffset = m_RealTimeSAConfig.SpectrogramCaptureOffset;

            // The chained assignment zeroes the rollover count first, and that zero is then stored
            // as both the extended swap number and the last register value. Spectrogram and PvT
            // counters restart together.
            for (i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                m_SwapNumber[i] = m_LastSwapRegNumber[i] = (long)(m_SwapNumberRollCount[i] = 0);
                m_PvTSwapNumber[i] = m_LastPvTSwapRegNumber[i] = (long)(m_PvTSwapNumberRollCount[i] = 0);
                m_PreviousSwaps[i] = 0;
                }
            // VerifyNextTrigger always verifies on loop 0, so no pending verify is kept from an
            // earlier run.
            m_TriggerVerifyNeeded = false;

            bool result = base.LateConfigure(abortHandler);

            ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();
            // The period is half the inverse of receiver 0's sample rate; at 100e6 samples/s this
            // gives 5e-9 s.
            double boardSamplePeriod = 1.0 / (2.0 * m_FeldsparWBDIFReceiver[0].ReceiverApi.GetSampleRate(0)); 
            double acqPoints = IQConfig.AcquisitionPoints;

            timingConfig.CompLeadDelay = (uint)IQConfig.CompLeadDelayForChirp;
            timingConfig.CompLagDelay = (uint)IQConfig.CompLagDelayForChirp;
            // The sweep length is in sample-clock ticks. For example, 1000 points times 5e-9 s
            // times a 200e6 clock gives 1000, plus 30 gives 1030. The cast to ulong truncates any
            // fraction.
            timingConfig.SweepLength = (ulong)(acqPoints * boardSamplePeriod * ToronadoDigitalIf.SampleClockRate) + 30;
            // Converts the trigger delay in seconds to sample-clock ticks, truncated by the uint
            // cast: a 1e-6 s delay at 200e6 gives 200.
            timingConfig.PostTriggerDelay = (uint)(IQConfig.TriggerConfig.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);

            m_FeldsparWBDIFTrigger.SetupTiming(timingConfig);

            return result;
            } // end LateConfigure

        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
            {
            // The slice-time tables are cleared from m_CaptureOffset before the base sets up the
            // trigger, so every arming, including each re-arm from ArmNextTrigger, starts with
            // empty timestamps.
            SetupSliceTimeResults();

            return base.SetupTrigger(abortHandler);
            }


        /// <summary>
        /// Arm only the next trigger at the requested interval.
        /// </summary>
        /// <param name="abortHandler">Abort handler object</param>
        /// <param name="loopCount">Index of count for loop entry</param>
        /// <returns>SacqReturnCODE</returns>
        public override SacqReturnCODE ArmNextTrigger(AbortHandler abortHandler, int loopCount)
            {
            // Both decisions are ANDed over the receivers, so one receiver answering no blocks the
            // action for all. NewTriggerRequired may also read swap counters, which updates
            // m_SwapNumber as a side effect.
            bool newTriggerRequired = true;
            bool newFMTPollRequired = true;
            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                newTriggerRequired = newTriggerRequired && NewTriggerRequired(i, loopCount, true);
                newFMTPollRequired = newFMTPollRequired && NewFMTPollRequired(i, loopCount);
                }

            if (newTriggerRequired)
                {
                bool aborted = false;

                // Makes the next VerifyNextTrigger verify again and timestamp the new trigger.
                m_TriggerVerifyNeeded = true;
                try
                    {
                    SacqRealTimeSATriggerConfig triggerConfig = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;
                    int i;

                    for (i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                        {
                        // Let in-flight spectrogram slices finish arriving before RTSA is shut
                        // down and the receivers stopped.
                        m_FeldsparWBDIFReceiver[i].WaitForRTSASpectrogramIO(1000); // 1000 allows redirected slices to arrive.
                        }
                    // With an abort handle present, ShutdownRTSA allows 2 seconds linked to that
                    // handle. It reads the final swap counters before resetting RTSA, so the
                    // counts used just below are current.
                    ShutdownRTSA(abortHandler.getAbortEvent(ref aborted));

                    for (i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                        {
                        m_FeldsparWBDIFReceiver[i].Stop();
                        m_FeldsparWBDIFReceiver[i].CleanUpAcquisition();

                        // The slice number receive count is zeroed by StartRTSASpectrogramIO so we
                        // need to fix up our slice count with what we got.
                        m_PreviousSwaps[i] += triggerConfig.UpdatesPerTrigger;
                        m_SwapNumber[i] = m_LastSwapRegNumber[i] = (long)(m_SwapNumberRollCount[i] = 0);
                        m_PvTSwapNumber[i] = m_LastPvTSwapRegNumber[i] = (long)(m_PvTSwapNumberRollCount[i] = 0);
                        }

                    m_FeldsparWBDIFTrigger.ShutdownTrigger(m_RealTimeSAConfig.TriggerConfig);
                    // Advances by the same amount as m_PreviousSwaps so that slice times and
                    // spectrogram IO offsets stay aligned with slice numbers.
                    m_CaptureOffset += triggerConfig.UpdatesPerTrigger;

                    // Failsafe protections against multiple arming steps over-acquiring slices.
                    if ((m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture != 0) && (triggerConfig.UserUpdatesPerTrigger != 0))
                        {
                        // The next trigger is clamped so the total stays within the requested
                        // count. With 100 slices to capture, MaxSliceAvailable 95 and 10 user
                        // updates, 95 + 10 > 100, so UpdatesPerTrigger becomes 5. When the sum
                        // fits, the current UpdatesPerTrigger is kept.
                        if (m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrogram].MaxSliceAvailable + triggerConfig.UserUpdatesPerTrigger > m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture)
                            {
                            triggerConfig.UpdatesPerTrigger = (uint)(m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture - m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrogram].MaxSliceAvailable);
                            }
                        }
                    else
                        {
                        // With no overall slice limit, or no user value, each trigger goes back to
                        // the user's updates-per-trigger value.
                        triggerConfig.UpdatesPerTrigger = triggerConfig.UserUpdatesPerTrigger;
                        }
                    if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                        {
                        for (i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                            {
                            m_FeldsparWBDIFReceiver[i].FlushRTSABuffers(m_RealTimeSAResult, abortHandler);
                            }
                        }

                    // This also calls SetupSliceTimeResults again, clearing slice times from the
                    // advanced m_CaptureOffset.
                    SetupTrigger(abortHandler);
                    }
                finally
                    {
                    // Releases the abort event taken for ShutdownRTSA, including when a step above
                    // throws.
                    abortHandler.releaseAbortEvent();
                    }
                return ArmTrigger(abortHandler);
                }
            else if (newFMTPollRequired)
                {
                // FMT polling re-arms nothing in hardware; it only sets the trigger back to
                // waiting. Loop 0 does not need the flag, because VerifyNextTrigger always
                // verifies on loop 0.
                if (loopCount != 0)
                    {
                    m_TriggerVerifyNeeded = true;
                    }

                m_RealTimeSAConfig.TriggerConfig.SignalTriggeredState(false);
                m_RealTimeSAConfig.TriggerConfig.SignalWaitForTriggerState(true);
                }

            return SacqReturnCODE.sacqReturnOK;
            }

        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
            {
            // Runs after the base verification on every call, so each verify sets User0 as the
            // alternate run event.
            SacqReturnCODE returnCode = base.VerifyTrigger(abortHandler);
            // Needed to allow aborts in FMT mode to work; also used for auto triggers.
            // It is a dummy register so nothing else is affected.
            m_FeldsparWBDIFTrigger.AlternateRunEvent = ReceiverEvents.User0;

            return returnCode;
            }

        public override SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
            {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;
            FeldsparWBDIFReceiver rx = m_FeldsparWBDIFReceiver[0];
            // Swap mode and trigger time are taken from receiver 0 only.
            bool autoSwap = rx.ReceiverApi.ReceiverApi.RTSA.AutoSwapping;

            if ((loopCount == 0) || (m_TriggerVerifyNeeded))
                {
                returnCode = VerifyTrigger(abortHandler);

                // In manual-swap mode each verify replaces the persistence timer, disposing the
                // old one first. The interval is HistogramUpdateRate times 1000, so a rate of 0.05
                // gives 50.
                if (autoSwap == false)
                    {
                    if (m_PersistenceTimer != null)
                        {
                        m_PersistenceTimer.Dispose();
                        }
                    m_PersistenceTimer = new IntervalTimer(m_RealTimeSAConfig.HistogramUpdateRate * 1000.0);
                    m_PersistenceTimer.Enabled = true;
                    }
                }

            // On the first loop the trigger time becomes the first-slice time for both the
            // spectrogram and PvT columns, and is stored in DateTime ticks at slice
            // m_CaptureOffset.
            if (loopCount == 0)
                {
                DateTime time;

                time = rx.ReceiverApi.ReceiverApi.RxFpga.TrigTime.ReadTime();
                m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrogram].FirstSliceTime = (ulong)time.Ticks;
                m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrogram].FirstSliceNumber = m_RealTimeSAConfig.SpectrogramSliceNumber;
                m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.PowerVsTime].FirstSliceTime = (ulong)time.Ticks;
                m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.PowerVsTime].FirstSliceNumber = m_RealTimeSAConfig.PowerVsTimeSliceNumber;
                m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.Spectrogram, (ulong)m_CaptureOffset, (ulong)time.Ticks);
                m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.PvT, (ulong)m_CaptureOffset, (ulong)time.Ticks);
                }
            else if (m_TriggerVerifyNeeded)
                {
                DateTime time;

                m_TriggerVerifyNeeded = false;
                time = rx.ReceiverApi.ReceiverApi.RxFpga.TrigTime.ReadTime();
                m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.Spectrogram, (ulong)m_CaptureOffset, (ulong)time.Ticks);
                m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.PvT, (ulong)m_CaptureOffset, (ulong)time.Ticks);
                }

            return returnCode;
            } // end VerifyNextTrigger


        /// <summary>
        /// Wait for a given sweep or acquisition to complete
        /// </summary>
        /// <param name="abortHandler">For testing for aborts</param>
        /// <param name="loopCount">Indicates the current dataloop number</param>
        /// <returns>SacqReturnCODE error code</returns>
        public override SacqReturnCODE WaitForAcquisitionComplete(AbortHandler abortHandler, int loopCount)
            {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;
            bool success = false;
            // be optimistic
            bool firstIteration = true;
            bool aborted = false;
            bool autoSwap = m_FeldsparWBDIFReceiver[0].ReceiverApi.ReceiverApi.RTSA.AutoSwapping;

            // Auto-swap mode counts hardware buffer swaps until enough slices exist. Manual mode
            // waits on the persistence timer instead.
            if (autoSwap)
                {
                // Loops until RequiredSlicesReceived reports enough slices, or until an abort or
                // timeout changes returnCode.
                while ((returnCode == SacqReturnCODE.sacqReturnOK) && (!RequiredSlicesReceived()))
                    {
                    bool tracesComplete = true;
                    int i;
                    
                    long sliceGoal;
                    long minSlice;
                    // Post-trigger completion must hold for every receiver. Once it does, no more
                    // slices will arrive.
                    for (i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                        {
                        tracesComplete = tracesComplete && m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSAPostTriggerComplete();
                        }
                    if (tracesComplete)
                        {
                        ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram);
                        // The slices actually available are minSlice minus sliceGoal. For example,
                        // slice number 50 with capture offset 40 gives a goal of 10; with a swap
                        // count of 13, 3 slices exist. A request for 8 is cut to 3, and a request
                        // is cut to 1 when none exist. If minSlice is below the goal, the uint
                        // cast turns the difference into a large value and the request is left
                        // unchanged.
                        sliceGoal = m_RealTimeSAConfig.SpectrogramSliceNumber - m_RealTimeSAConfig.SpectrogramCaptureOffset;
                        minSlice = GetMinSwapNumber();

                        if (m_RealTimeSAConfig.NumSpectrogramSlicesToReturn > (uint)(minSlice - sliceGoal))
                            {
                            if (minSlice - sliceGoal == 0)
                                {
                                m_RealTimeSAConfig.NumSpectrogramSlicesToReturn = 1;
                                }
                            else
                                {
                                m_RealTimeSAConfig.NumSpectrogramSlicesToReturn = (uint)(minSlice - sliceGoal);
                                }
                            }

                        if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                            {
                            ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.pvt);
                            // Trims the PvT request the same way, using the PvT counters and
                            // PvTCaptureOffset.
                            sliceGoal = m_RealTimeSAConfig.PowerVsTimeSliceNumber - m_RealTimeSAConfig.PvTCaptureOffset;
                            minSlice = GetMinPvTSwapNumber();

                            if (m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn > (uint)(minSlice - sliceGoal))
                                {
                                if (minSlice - sliceGoal == 0)
                                    {
                                    m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn = 1;
                                    }
                                else
                                    {
                                    m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn = (uint)(minSlice - sliceGoal);
                                    }
                                }
                            }
                         // After trimming, the wait ends with the current return code.
                         break;
                        }

                    try
                        {
                        bool wasAborted = false;
                        WaitHandle handle = abortHandler.getAbortEvent(ref wasAborted);

                        if (wasAborted)
                            {
                            returnCode = SacqReturnCODE.sacqReturnABORTED;
                            break;
                            }
                        // Only the very first pass of loop 0 without a histogram skips the wait,
                        // so swap counters are read at once and slices that already arrived can
                        // end the loop early. Every other pass blocks on a BufferSwap event per
                        // receiver, with no timeout but interrupted by the abort handle.
                        if ((loopCount != 0) || !firstIteration ||
                            m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                            {
                            for (i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                                {
                                m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.BufferSwap, Timeout.Infinite, handle);
                                }
                            }
                        firstIteration = false;
                        ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram);
                        if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                            {
                            ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.pvt);
                            }
                        success = true;
                        }
                    catch (Agilent.CommonBaseband.HWControl.AbortException)
                        {
                        returnCode = SacqReturnCODE.sacqReturnABORTED;
                        }
                    catch (Agilent.CommonBaseband.HWControl.TimeoutException)
                        {
                        returnCode = SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT;
                        }
                    catch
                        {
                        // Any other exception ends the wait with an acquisition failure; the
                        // finally block still releases the abort event.
                        return SacqReturnCODE.sacqReturnACQ_FAILURE;
                        }
                    finally
                        {
                        abortHandler.releaseAbortEvent();
                        }
                    }
                // If no wait finished, for example after an abort or a trace-complete break on the
                // first pass, the counters are read again so later readers see the latest values.
                if (!success)
                    {
                    ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram);
                    if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                        {
                        ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.pvt);
                        }
                    }
                }
            else
                {
                // Only this branch accepts a null abort handler.
                WaitHandle handle = null;
                if (abortHandler != null)
                    {
                    handle = abortHandler.getAbortEvent(ref aborted);
                    }
                try
                    {
                    if (!aborted)
                        {
                        // The expected time is 1024 bins on the first loop, and 1024 minus the FFT
                        // overlap after that. At 100e6 samples/s with an overlap of 256, that is
                        // 10.24e-6 s and then 7.68e-6 s. The timer must already exist, since
                        // VerifyNextTrigger creates it in this mode.
                        double binsTime = 1.0 / m_FeldsparWBDIFReceiver[0].ReceiverApi.GetSampleRate(0);
                        double expectedTime;
                        if (loopCount == 0)
                            {
                            expectedTime = binsTime * 1024;
                            }
                        else
                            {
                            expectedTime = binsTime * (1024 - m_RealTimeSAConfig.FFTOverlapPoints);
                            }
                        if (handle != null)
                            {
                            m_PersistenceTimer.Wait(expectedTime, Timeout.Infinite, handle, true);
                            }
                        else
                            {
                            m_PersistenceTimer.Wait(expectedTime, Timeout.Infinite, true);
                            }
                        }
                    else
                        {
                        returnCode = SacqReturnCODE.sacqReturnABORTED;
                        }
                    }
                finally
                    {
                    if (abortHandler != null)
                        {
                        abortHandler.releaseAbortEvent();
                        }
                    }
                }

            return returnCode;
            }  // end WaitForAcquisitionComplete



        /// <summary>
        /// The routine is responsible for making sure the data is sampled and that any actions
        /// necessary to clean up acquisition areDONE after this returns.
        /// Handles a single acquisition cycle.
        /// </summary>
        /// <param name="abortHandler">For testing for aborts</param>
        /// <returns>True: success, False: otherwise</returns>
        public override bool AutoRetrieval(AbortHandler abortHandler)
            {
            bool status = true;
            bool aborted = false;
            bool bufferRolled = false;

            // If the config, result or receiver list is missing, nothing is retrieved and true is
            // returned.
            if ((IQConfig != null) && (IQResult != null) && (m_FeldsparWBDIFReceiver != null))
                {
                FeldsparWBDIFReceiver rxapi = m_FeldsparWBDIFReceiver[0];
                bool autoSwap = rxapi.ReceiverApi.ReceiverApi.RTSA.AutoSwapping;
                // The Hardbop Start subscription check here and the Stop check at the end bracket
                // the retrieval.
                if (IQConfig.HardbopControl != null)
                    {
                    IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.Start);
                    }
                try
                    {
                    int[] HardbopOffset = new int[m_FeldsparWBDIFReceiver.Count];
                    WaitHandle handle = abortHandler.getAbortEvent(ref aborted);
                    int twidthLength;
                    int twidthActive;
                    ReceiverChannel.DataTypes twidthMode;
                    int i;

                    // When an abort is already pending, it returns true at once; the finally block
                    // still releases the abort event.
                    if (aborted)
                        {
                        return aborted;
                        }
                    ++m_WhichFFTBuffer;
                    m_WhichFFTBuffer %= 2;
                    for (i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                        {
                        // In manual mode each receiver's RTSA buffers are swapped; the swap
                        // returns the FFT count and reports whether the buffer rolled. The out
                        // flag is overwritten per receiver, so the last receiver's value remains.
                        // In auto mode the FFT count is the configured number of FFTs per update.
                        if (!autoSwap)
                            {
                            HardbopOffset[i] = m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.SwapRTSABuffers(handle, out bufferRolled);
                            m_RealTimeSAResult.AutoSwapMode = false;
                            }
                        else
                            {
                            HardbopOffset[i] = m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate;
                            m_RealTimeSAResult.AutoSwapMode = true;
                            }
                        }

                    ReceiverSettings settings = rxapi.ReceiverApi.ReceiverApi;
                    settings.Channels[0].GetDataInfo(out twidthLength, out twidthMode, out twidthActive, out twidthActive);
                    // Reads indices 0 and 1, so at least two receivers must be present; the
                    // smaller FFT count of the two is used.
                    m_RealTimeSAResult.HistogramFFTCounts = Math.Min(HardbopOffset[0], HardbopOffset[1]);
                    // Only the manual-swap path sets bufferRolled; in auto-swap mode this stays
                    // false.
                    m_RealTimeSAResult.FMTTriggerPresent = bufferRolled;
                    // This value is used by the Persistence Blocks so the trace can be rescaled between the 1x and 2x decimation settings.
                    // It assumes that shifting one bit to the right is a division by 2, and that trace is in linear power units.
                    m_RealTimeSAResult.AverageDetectorScale = 1 << rxapi.ReceiverApi.ReceiverApi.RxFpga.FFTControl.FFTTracePreshiftFactor;
                    }
                finally
                    {
                    abortHandler.releaseAbortEvent();
                    }

                if (m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Histogram))
                    {
                    if (autoSwap)
                        {
                        // Auto mode reports the requested histogram range. Manual mode always
                        // reports one histogram at slice 1 with none available for readback.
                        m_RealTimeSAResult.CurrentResult = ResultType.HistogramAutoMode;
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Histogram].CurrentSliceNumber = m_RealTimeSAConfig.HistogramNumber;
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Histogram].CurrentNumberOfSlices = m_RealTimeSAConfig.NumberOfHistogramsToReturn;
                        }
                    else
                        {
                        m_RealTimeSAResult.CurrentResult = ResultType.Histogram;
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Histogram].CurrentSliceNumber = 1;
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Histogram].CurrentNumberOfSlices = 1;
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Histogram].MaxSliceAvailable = 0;
                        }

                    IMergedDataBuffer histogramDataBuffer = m_RealTimeSAResult.HistogramSignal.Data
                                                                as IMergedDataBuffer;
                    if (histogramDataBuffer != null)
                        {
                        try
                            {
                            // Each parallel body selects its receiver's part of the merged buffer
                            // by setting ActiveBuffer and ThreadBuffer to the receiver index plus
                            // one. The finally block restores 0 and -1, even if a body throws.
                            // Channel 1 carries the histogram and channel 0 the overflow
                            // histogram.
                            Parallel.For(0, m_FeldsparWBDIFReceiver.Count, i =>
                                {
                                histogramDataBuffer.ActiveBuffer = (uint)(i + 1);
                                histogramDataBuffer.ThreadBuffer = i + 1;
                                using (ParallelAbortHandler PARALLEL_abort_handler = new ParallelAbortHandler(abortHandler))
                                    {
                                    // status is only cleared from parallel bodies, so any
                                    // receiver's failure remains.
                                    if (!m_FeldsparWBDIFReceiver[i].GetData(1, m_RealTimeSAResult.HistogramSignal.NumberOfPoints, m_RealTimeSAResult, m_RxGainCompensation[i], PARALLEL_abort_handler))
                                        {
                                        status = false;
                                        }
                                    }
                                });
                            }
                        finally
                            {
                            histogramDataBuffer.ActiveBuffer = 0;
                            histogramDataBuffer.ThreadBuffer = -1;
                            }
                        // CurrentResult is changed before the overflow batch, because the result
                        // object is passed to each GetData call.
                        if (autoSwap)
                            {
                            m_RealTimeSAResult.CurrentResult = ResultType.OverflowHistogramAutoMode;
                            }
                        else
                            {
                            m_RealTimeSAResult.CurrentResult = ResultType.OverflowHistogram;
                            }
                        }

                    IMergedDataBuffer overflowHistogramDataBuffer = m_RealTimeSAResult.OverflowHistogramSignal.Data
                                                                        as IMergedDataBuffer;
                    if (overflowHistogramDataBuffer != null)
                        {
                        try
                            {
                            Parallel.For(0, m_FeldsparWBDIFReceiver.Count, i =>
                                {
                                overflowHistogramDataBuffer.ActiveBuffer = (uint)(i + 1);
                                overflowHistogramDataBuffer.ThreadBuffer = i + 1;
                                    using (ParallelAbortHandler PARALLEL_abort_handler = new ParallelAbortHandler(abortHandler))
                                    {
                                    if (!m_FeldsparWBDIFReceiver[i].GetData(0, m_RealTimeSAResult.OverflowHistogramSignal.NumberOfPoints, m_RealTimeSAResult, m_RxGainCompensation[i], PARALLEL_abort_handler))
                                        {
                                        status = false;
                                        }
                                    }
                                });
                            }
                        finally
                            {
                            overflowHistogramDataBuffer.ActiveBuffer = 0;
                            overflowHistogramDataBuffer.ThreadBuffer = -1;
                            }
                        }
                    // used in readback, which reads histogram data relative to the sliceNumber
                    long minSwapNumber = GetMinSwapNumber();
                    // Readback reads one slice behind the swap count, floored at zero: a count of
                    // 5 gives 4, and a count of 1 or less gives 0.
                    if (minSwapNumber <= 1)
                        {
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Histogram].MaxSliceAvailable = 0;
                        }
                    else
                        {
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Histogram].MaxSliceAvailable = minSwapNumber - 1;
                        }

                    // calculate NumberOfHistogramSlicesInFlight on each retrieval
                    rxapi.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Read();
                    // The current swap position combines receiver 0's raw register,
                    // m_PreviousSwaps[0] and SpectrogramCaptureOffset. Buffers in flight =
                    // NumberOfHistogramsToReturn + current − HistogramNumber; for example, 4 + 20
                    // − 18 = 6.
                    uint currentSwapNumber = (uint)(rxapi.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Counter + m_PreviousSwaps[0] + m_RealTimeSAConfig.SpectrogramCaptureOffset);
                    m_RealTimeSAResult.NumHistogramBuffersInFlight = (uint)(m_RealTimeSAConfig.NumberOfHistogramsToReturn +
                                                                currentSwapNumber -
                                                                m_RealTimeSAConfig.HistogramNumber);
                    }

                if (m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrum))
                    {
                    if (autoSwap)
                        {
                        m_RealTimeSAResult.CurrentResult = ResultType.SpectrumAutoMode;
                        bool measActive = rxapi.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Tracking);
                        bool active = m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Histogram);
                        // In auto mode, without tracking or with a required histogram, the
                        // spectrum follows histogram numbering and is read on its own. Otherwise
                        // it follows the spectrogram slice range and is shared with the
                        // spectrogram when that is required.
                        if ((!measActive) || (active))
                            {
                            m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrum].CurrentSliceNumber = m_RealTimeSAConfig.HistogramNumber;
                            m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrum].CurrentNumberOfSlices = m_RealTimeSAConfig.NumberOfHistogramsToReturn;
                            m_RealTimeSAResult.SharedSpectrumSpectrogram = false;
                            }
                        else
                            {
                            m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrum].CurrentSliceNumber = m_RealTimeSAConfig.SpectrogramSliceNumber;
                            m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrum].CurrentNumberOfSlices = m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;
                            m_RealTimeSAResult.SharedSpectrumSpectrogram = m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrogram);
                            }
                        }
                    else
                        {
                        m_RealTimeSAResult.CurrentResult = ResultType.Spectrum;
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrum].CurrentNumberOfSlices = 1;
                        m_RealTimeSAResult.SharedSpectrumSpectrogram = false;
                        }
                    
                    // A shared spectrum skips its own fetch and uses the spectrogram data read
                    // below.
                    if (!m_RealTimeSAResult.SharedSpectrumSpectrogram)
                        {
                        IMergedDataBuffer spectrumDataBuffer = m_RealTimeSAResult.SpectrumSignal.Data
                                                                    as IMergedDataBuffer;
                        if (spectrumDataBuffer != null)
                            {
                            try
                                {
                                Parallel.For(0, m_FeldsparWBDIFReceiver.Count, i =>
                                    {
                                    spectrumDataBuffer.ActiveBuffer = (uint)(i + 1);
                                    spectrumDataBuffer.ThreadBuffer = i + 1;
                                    using (ParallelAbortHandler PARALLEL_abort_handler = new ParallelAbortHandler(abortHandler))
                                        {
                                        // Each receiver supplies 2048 points on channel 1.
                                        if (!m_FeldsparWBDIFReceiver[i].GetData(1, 2048, m_RealTimeSAResult, m_RxGainCompensation[i], PARALLEL_abort_handler))
                                            {
                                            status = false;
                                            }
                                        }
                                    });
                                }
                            finally
                                {
                                spectrumDataBuffer.ActiveBuffer = 0;
                                spectrumDataBuffer.ThreadBuffer = -1;
                                }
                            }
                        }
                    }
                if ((m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram)) ||
                    (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime)))
                    {
                    // MarkSpectrogram stays true unless a separate, unshared spectrum was also
                    // required and fetched above.
                    m_RealTimeSAResult.MarkSpectrogram = true;
                    m_RealTimeSAResult.CurrentResult = ResultType.Spectrogram;
                    m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrogram].CurrentSliceNumber = m_RealTimeSAConfig.SpectrogramSliceNumber;
                    m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrogram].CurrentNumberOfSlices = m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;

                    // Spectrogram data is fetched only when it is required. When only PvT is
                    // active, the slice numbering and MaxSliceAvailable are still updated.
                    if (m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrogram))
                        {
                        if ((m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrum)) &&
                            !m_RealTimeSAResult.SharedSpectrumSpectrogram)
                            {
                            m_RealTimeSAResult.MarkSpectrogram = false;
                            }

                        IMergedDataBuffer spectrogramDataBuffer = m_RealTimeSAResult.SpectrogramSignal.Data
                                                                    as IMergedDataBuffer;

                        if (spectrogramDataBuffer != null)
                            {
                            try
                                {
                                Parallel.For(0, m_FeldsparWBDIFReceiver.Count, i =>
                                    {
                                    spectrogramDataBuffer.ActiveBuffer = (uint)(i + 1);
                                    spectrogramDataBuffer.ThreadBuffer = i + 1;
                                    using (ParallelAbortHandler PARALLEL_abort_handler = new ParallelAbortHandler(abortHandler))
                                        {
                                        if (!m_FeldsparWBDIFReceiver[i].GetData(1, 2048, m_RealTimeSAResult, m_RxGainCompensation[i], PARALLEL_abort_handler))
                                            {
                                            status = false;
                                            }
                                        }
                                    });
                                }
                            finally
                                {
                                spectrogramDataBuffer.ActiveBuffer = 0;
                                spectrogramDataBuffer.ThreadBuffer = -1;
                                }
                            }
                        }
                    // used in readback, which reads spectrogram data relative to the sliceNumber
                    long minSwapNumber = GetMinSwapNumber();
                    if (minSwapNumber <= 1)
                        {
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrogram].MaxSliceAvailable = 0;
                        }
                    else
                        {
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrogram].MaxSliceAvailable = minSwapNumber - 1;
                        }
                    // The FFTs-per-slice value is taken from receiver 0.
                    m_RealTimeSAResult.FFTsPerSlice = (uint)rxapi.ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate;
                    }

                if (m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.PowerVsTime) ||
                    m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.RawPowerVsTime))
                    {
                    m_RealTimeSAResult.CurrentResult = ResultType.PowerVsTime;
                    m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.PowerVsTime].CurrentSliceNumber = m_RealTimeSAConfig.PowerVsTimeSliceNumber;
                    m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.PowerVsTime].CurrentNumberOfSlices = m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn;

                    IMergedDataBuffer rawPowerVsTimeData = m_RealTimeSAResult.RawPowerVsTimeSignal.Data as IMergedDataBuffer;
                    IMergedDataBuffer pvtData = m_RealTimeSAResult.PowerVsTimeSignal.Data as IMergedDataBuffer;
                    // Raw and processed PvT buffers must both be merged buffers. Each parallel
                    // body selects its own part of both before a single GetData call.
                    if ((rawPowerVsTimeData != null) && (pvtData != null))
                        {
                        try
                            {
                            Parallel.For(0, m_FeldsparWBDIFReceiver.Count, i =>
                                {
                                rawPowerVsTimeData.ActiveBuffer = (uint)(i + 1);
                                rawPowerVsTimeData.ThreadBuffer = i + 1;
                                pvtData.ActiveBuffer = (uint)(i + 1);
                                pvtData.ThreadBuffer = i + 1;
                                using (ParallelAbortHandler PARALLEL_abort_handler = new ParallelAbortHandler(abortHandler))
                                    {
                                    if (!m_FeldsparWBDIFReceiver[i].GetData(1, 2048, m_RealTimeSAResult, m_RxGainCompensation[i], PARALLEL_abort_handler))
                                        {
                                        status = false;
                                        }
                                    }
                                });
                            }
                        finally
                            {
                            rawPowerVsTimeData.ActiveBuffer = 0;
                            rawPowerVsTimeData.ThreadBuffer = -1;
                            pvtData.ActiveBuffer = 0;
                            pvtData.ThreadBuffer = -1;
                            }
                        }
                    // used in readback, which reads power vs time data relative to the sliceNumber
                    long minSwapNumber = GetMinPvTSwapNumber();
                    if (minSwapNumber <= 1)
                        {
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.PowerVsTime].MaxSliceAvailable = 0;
                        }
                    else
                        {
                        m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.PowerVsTime].MaxSliceAvailable = minSwapNumber - 1;
                        }
                    }

                // The FIFO-overflow flag is ORed over all receivers. When an abort was requested
                // the check is skipped, and the previous flag value remains.
                if (!abortHandler.abortRequested())
                    {
                    // Check the receiver status reg for errors and such
                    bool statusError = false;
                    for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                        {
                        m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RxFpga.Status.Read();
                        statusError |= m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RxFpga.Status.FFTFifoOverflow != 0;
                        }
                    m_RealTimeSAResult.FFTFifoOverflow = statusError;
                    }

                // Gain compensation and sample period are reported from receiver 0; the period is
                // 1/(2 × sample rate), as in LateConfigure.
                IQResult.ReceiverGainCompensation = m_RxGainCompensation[0];
                // Copying in values used by HWLogicals
                IQResult.ActualIFBW = IQConfig.IfBw;
                IQResult.ActualIFType = IQConfig.IFType;
                IQResult.ActualSamplePeriod = 1.0 / (2.0 * rxapi.ReceiverApi.GetSampleRate(0));
                if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram) ||
                    m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                    {
                    // A new capture-info object is built on each retrieval, so per-receiver
                    // entries added by CurrentCaptureInfo begin from this fresh object.
                    m_RealTimeSACaptureInfo = new RealTimeSADualCaptureInfo();
                    m_RealTimeSACaptureInfo.SingleDifFrequencyBins = m_RealTimeSAResult.SingleDifFrequencyBins;
                    m_RealTimeSACaptureInfo.DisplayFrequencyBins = m_RealTimeSAResult.DisplayFrequencyBins;
                    m_RealTimeSACaptureInfo.EdgeFrequencyBinsOffset = m_RealTimeSAResult.EdgeFrequencyBinsOffset;
                    m_RealTimeSACaptureInfo.CenterFrequencyBinsOffset = m_RealTimeSAResult.CenterFrequencyBinsOffset;
                    }
                IQResult.TriggerDelayRemainderInSecs = 0;
                IQResult.TriggerInterpTimeInSecs = 0;
                if (IQConfig.HardbopControl != null)
                    {
                    IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.Stop);
                    }
                }
            return status;
            }// end AutoRetrieval


        /// <summary>
        /// Stop any previous trigger and acquisition
        /// </summary>
        /// <param name="abortHandler">object indicating if there's a pending abort</param>
        /// <param name="loopCount">index of count for loop entry</param>
        /// <returns>error code</returns>
        public override SacqReturnCODE StopLastAcquisition(AbortHandler abortHandler, int loopCount)
            {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;
            // A null handle gives ShutdownRTSA a 0.2 second limit with no abort link. It reads the
            // final swap counters, so the readback limits below use the last counts.
            ShutdownRTSA(null);
            if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
                {
                // used in readback, which reads spectrogram data relative to the sliceNumber
                m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.Spectrogram].MaxSliceAvailable = GetMinSwapNumber() - 1;
                }
            if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                {
                // used in readback, which reads power vs time data relative to the sliceNumber
                m_RealTimeSAResult.SliceInfo[(int)SliceInfo.ColumnType.PowerVsTime].MaxSliceAvailable = GetMinPvTSwapNumber() - 1;
                }
            return returnCode;
            }  // end StopLastAcquisition


        public override bool DoneWithHw()
            {
            // When spectrogram or PvT is active, RTSA is not shut down here; only the base cleanup
            // and timer disposal run.
            if ((!m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram)) &&
                (!m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime)))
                {
                ShutdownRTSA(null);
                }
            base.DoneWithHw();
            // The timer is disposed under the same object lock, so repeated calls dispose it only
            // once and then see null.
            lock (this)
                {
                if (m_PersistenceTimer != null)
                    {
                    m_PersistenceTimer.Dispose();
                    m_PersistenceTimer = null;
                    }
                }
            return true;
            }

        /// <summary>
        /// Get the largest swap number of all of the Rx channel numbers
        /// </summary>
        /// <returns></returns>
        public long GetMinSwapNumber()
            {
            // Starts at -1 and keeps the largest total swap count over all receivers, so receivers
            // at 7 and 9 give 9, and an empty receiver list gives -1.
            long minSwapNumber = -1;
            long tmpSwapNumber = 0;

            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                tmpSwapNumber = GetSwapNumber(i);
                if (minSwapNumber < tmpSwapNumber)
                    {
                    minSwapNumber = tmpSwapNumber;
                    }
                }

            return minSwapNumber;
            }

        public long GetSwapNumber(int whichReceiver)
            {
            // Slices from earlier triggers plus the current trigger's extended count.
            return (m_SwapNumber[whichReceiver] + m_PreviousSwaps[whichReceiver]);
            }

        /// <summary>
        /// Get the largest swap number of all of the Rx channel numbers
        /// for the PvT "register bank".  NOTE: this is not real physical
        /// registers to read from, but an emulation of physical register
        /// scheme.
        /// </summary>
        /// <returns></returns>
        public long GetMinPvTSwapNumber()
            {
            // Same largest-value scan as GetMinSwapNumber, using the PvT totals.
            long minSwapNumber = -1;
            long tmpSwapNumber = 0;

            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                tmpSwapNumber = GetPvTSwapNumber(i);
                if (minSwapNumber < tmpSwapNumber)
                    {
                    minSwapNumber = tmpSwapNumber;
                    }
                }

            return minSwapNumber;
            }

        public long GetPvTSwapNumber(int whichReceiver)
            {
            // Previous-trigger slices are shared with the spectrogram count, since a re-arm
            // advances both by the same m_PreviousSwaps.
            return (m_PvTSwapNumber[whichReceiver] + m_PreviousSwaps[whichReceiver]);
            }

        public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
            {
            // Returns without changes when no capture ranges are given or no slices are requested.
            SortedList<RtsaCaptureRange, RtsaCaptureInfo> ranges = settings.ReadInfo as SortedList<RtsaCaptureRange, RtsaCaptureInfo>;
            if (ranges == null)
                {
                return;
                }
            if (settings.Length == 0)
                {
                return;
                }
            bool aborted = false;
            int numReceivers = m_FeldsparWBDIFReceiver.Count;
            const int FFT_LENGTH = 1024 * 2;
            // Each receiver gets Length × 2048 ints; for example, 10 slices with 2 receivers need
            // 20480 per receiver and 40960 in total. The raw buffer is reallocated only when its
            // size differs from this.
            long bufferLength = settings.Length * FFT_LENGTH * 1;
            long totalBufferLength = numReceivers * bufferLength;
   
            if (settings.RawBuffer == null || settings.RawBuffer.Count != totalBufferLength)
                {
                settings.RawBuffer = MemoryManager.GetSegmentInt((int)totalBufferLength);
                }

            // The buffer mode comes from the first capture range and is applied to every receiver
            // before reading.
            bool hasSpect = ranges.Values[0].BufferMode.HasFlag(RtsaCaptureInfo.CaptureBufferMode.Spectrogram);
            bool hasPvT = ranges.Values[0].BufferMode.HasFlag(RtsaCaptureInfo.CaptureBufferMode.PvT);
            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                m_FeldsparWBDIFReceiver[i].SetRTSABufferMode(hasSpect, hasPvT, false, settings.AbortHandler);
                // Receiver i reads into its own slice of the raw buffer, starting i × bufferLength
                // past the buffer's lower bound.
                ArraySegment<int> bufferSegment = new ArraySegment<int>(settings.RawBuffer.InnerArray(), settings.RawBuffer.InnerLowerBound + (int)(i * bufferLength), (int)bufferLength);

                if (settings.Channel == 0)
                    {
                    // Channel 0 reads spectrogram slices straight into the raw segment, starting
                    // at settings.Offset.
                    m_FeldsparWBDIFReceiver[i].GetRTSASpectrogramData(bufferSegment, settings.Offset, (uint)settings.Length, false, true, settings.AbortHandler);
                    }
                else
                    {
                    // Other channels are read as power-vs-time, section by section, with each
                    // section's own gain compensation and average-detector scaling.
                    RtsaCaptureSectionIterator it = new RtsaCaptureSectionIterator((uint)settings.Offset, (uint)settings.Length, ranges, false);
                    while (it.MoveNext())
                        {
                        RtsaCaptureSection section = it.Current;
                        uint numSlices = (uint)(section.End - section.Start);

                        if (settings.OutputBuffer.GetType().Equals(typeof(double[])))
                            {
                            // The output window starts at the section's first slice × 1024 and
                            // spans 1024 values per slice; for example, a section over slices 3 to
                            // 5 writes 2048 values starting at 3072.
                            ArraySegment<double> pvtOut = new ArraySegment<double>((double[])settings.OutputBuffer, (int)section.Start * 1024, (int)numSlices * 1024);
                            m_FeldsparWBDIFReceiver[i].GetRTSAPowerVsTimeData(bufferSegment, pvtOut, ref aborted, section.Info.PvTGainCompensation, section.Slice, numSlices, false, section.Info.PvTAverageDetector, section.Info.PvTAverageScale, section.Info.PvTFirstSliceAverageScale, null, settings.AbortHandler);
                            }
                        else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<double>)))
                            {
                            // The segment's own lower bound is added, so the slice offset is
                            // relative to the segment rather than the inner array.
                            ArraySegmentEx<double> pvtOutEx = (ArraySegmentEx<double>)settings.OutputBuffer;
                            ArraySegment<double> pvtOut = new ArraySegment<double>(pvtOutEx.InnerArray(), pvtOutEx.InnerLowerBound + (int)section.Start * 1024, (int)numSlices * 1024);
                            m_FeldsparWBDIFReceiver[i].GetRTSAPowerVsTimeData(bufferSegment, pvtOut, ref aborted, section.Info.PvTGainCompensation, section.Slice, numSlices, false, section.Info.PvTAverageDetector, section.Info.PvTAverageScale, section.Info.PvTFirstSliceAverageScale, null, settings.AbortHandler);
                            }
                        else
                            {
                            // Any other output type is treated as a SpectrogramPlaybackBuffer,
                            // writing into its slice data.
                            SpectrogramPlaybackBuffer pvtOutEx = settings.OutputBuffer as SpectrogramPlaybackBuffer;
                            ArraySegment<double> pvtOut = new ArraySegment<double>(pvtOutEx.SliceData, (int)section.Start * 1024, (int)numSlices * 1024);
                            m_FeldsparWBDIFReceiver[i].GetRTSAPowerVsTimeData(bufferSegment, pvtOut, ref aborted, section.Info.PvTGainCompensation, section.Slice, numSlices, false, section.Info.PvTAverageDetector, section.Info.PvTAverageScale, section.Info.PvTFirstSliceAverageScale, null, settings.AbortHandler);
                            }
                        }
                    // Once any receiver reports an abort, OverRange becomes true and stays true.
                    results.OverRange = results.OverRange ? true : aborted;
                    }
                }

            // Reports Length × 2048 samples, independent of receiver count or channel.
            results.SamplesRead = settings.Length * 2048;
            }

        /// <summary>
        /// Gets parameters associated with the current
        /// capture.  Used for deep capture storage.
        /// </summary>
        public override DeepCaptureInfo CurrentCaptureInfo
            {
            get
                {
                if (m_FeldsparWBDIFReceiver != null)
                    {
                    for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                        {
                        // One entry per receiver. ActiveChannels counts spectrogram and PvT, from
                        // 0 to 2, and the capture size is 2 × 2048. SliceInfo is the result's own
                        // object, so all entries share it.
                        RealTimeSACaptureInfo rsi = new RealTimeSACaptureInfo();
                        rsi.ActiveChannels = 0;
                        if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
                            {
                            rsi.ActiveChannels++;
                            }
                        if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                            {
                            rsi.ActiveChannels++;
                            }
                        rsi.CaptureSize[0] = 2 * 2048;
                        rsi.IFType = IFTypes.DIF;
                        rsi.ReceiverGainCompensation = m_RxGainCompensation[i];
                        rsi.SliceInfo = m_RealTimeSAResult.SliceInfo;
                        m_RealTimeSACaptureInfo.RealTimeSACaptureInfos.Add(rsi);
                        }
                    }
                // Relies on AutoRetrieval having created m_RealTimeSACaptureInfo. Repeated reads
                // keep appending receiver entries to the same object.
                m_RealTimeSACaptureInfo.ReceiverGainCompensation = m_RxGainCompensation[0];
                m_RealTimeSACaptureInfo.Generator = this;
                m_RealTimeSACaptureInfo.IsDualAcquisition = true;
                return m_RealTimeSACaptureInfo;
                }
            }

        /// <summary>
        /// Returns the overall gain offset that should be applied to all traces captured by the
        /// specified receiver.
        /// </summary>
        public double GetCorrectionGainOffset(int whichReceiver)
            {
            // Converts the linear compensation to dB; for example, a compensation of 2 gives about
            // 6.02 dB.
            return (20.0 * Math.Log10(m_RxGainCompensation[whichReceiver]));
            }

        public double GetFinalCorrectionGainOffset(int whichReceiver)
            {
            // A compensation of 1 gives 45.826 − 60 = −14.174, and 0.5 gives 45.826 − 53.98 ≈
            // −8.15.
            return (45.826 - (20.0 * Math.Log10(m_RxGainCompensation[whichReceiver] * 1000.0)));
            }

        #endregion

        #region Protected Methods

        protected override void SetConfig(SacqBaseConfig configIn)
            {
            // A hard cast, so a config of the wrong type throws InvalidCastException;
            // NextConfigure catches that and reports false.
            m_RealTimeSAConfig = (SacqRealTimeSAConfig)configIn;
            }

        protected override void SetResult(SacqBaseResult resultIn)
            {
            // Hard cast as in SetConfig; the stored result feeds IQResult and every retrieval.
            m_RealTimeSAResult = (SacqRealTimeSAResult)resultIn;

            }

        protected override bool SetupReceiver(AbortHandler abortHandler)
            {
            // Restarts the buffer toggle that AutoRetrieval flips on each retrieval.
            m_WhichFFTBuffer = 0;

            IQConfig.CalFilterAutoScaling = true;

            if (m_RealTimeSAConfig != null)
                {
                // Get DifCapabilities for the given extendFlatness setting.
                DifCapabilitiesSpecifier specifier = new DifCapabilitiesSpecifier(IFTypes.DIF,
                                                                                  m_RealTimeSAConfig.ExtendIfFlatness);

                DifCapabilitiesContainer capabilities = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(specifier);

                m_RealTimeSAConfig.MaxRBWSetting = capabilities.MaxRTSARBW;
                }
            bool success = true;
            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                // The && short-circuits, so once one receiver fails, later receivers are not set
                // up and the result is false.
                success = success && m_FeldsparWBDIFReceiver[i].SetupReceiver(m_RealTimeSAConfig);
                }
            return success;
            }

        protected override void FinishTriggerSetup(AbortHandler abortHandler)
            {
            base.FinishTriggerSetup(abortHandler);
            // The DR needs to know about the trigger time offset in FMT mode and the bin spacing.
            int displayAmplitudeBins = 0;
            int displayFrequencyBins = 0;
            int singleDifFrequencyBins = 0;
            int edgeFrequencyBinsCenterOffset = 0;
            int centerFrequencyBinsCenterOffset = 0;
            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                // The ratio is DisplayedFrequencyBins over 1024, and bandwidth is half the
                // resulting oversampled rate. Trigger bin spacing reduces to sample rate / 1024.
                // At 100e6 with 2048 bins, bandwidth is 100e6 and spacing 97656.25.
                double sampleRate = m_FeldsparWBDIFReceiver[i].ReceiverApi.GetSampleRate(0);
                double binSpacing = m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.Channels[0].DisplayedFrequencyBins;
                double overSampleRatio = binSpacing / 1024.0;
                double overSampleRate = sampleRate * overSampleRatio;
                double bandwidth = overSampleRate / 2.0;
                double triggerBinSpacing = overSampleRate / binSpacing;
                double FMTOffset = 0.0;
                // Receiver 1 uses the high NCO reference bin and every other receiver the low one.
                // A reference bin of 430 gives 4 × 97656.25 = 390625, which is subtracted from the
                // bandwidth.
                if (i == 1)
                    {
                    FMTOffset = triggerBinSpacing * (434.0 - m_HighNcoControl.ReferenceBin);
                    }
                else
                    {
                    FMTOffset = triggerBinSpacing * (434.0 - m_LowNcoControl.ReferenceBin);
                    }
                bandwidth -= FMTOffset;
                // These bin values are overwritten on each pass, so the result fields set after
                // the loop hold the last receiver's values.
                displayAmplitudeBins = ((Agilent.CommonBaseband.HWControl.ReceiverSettings)(m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi)).Channels[0].DisplayedAmplitudeBins;
                m_FeldsparWBDIFReceiver[i].GetDisplayFrequencyBins(IQConfig.IfBw, sampleRate, ((Agilent.CommonBaseband.HWControl.ReceiverSettings)(m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi)).RTSA.WindowLength, true, ref displayFrequencyBins, ref singleDifFrequencyBins, ref edgeFrequencyBinsCenterOffset, ref centerFrequencyBinsCenterOffset);
                if (m_ApplyCorrectionGainOffset)
                    {
                    // SetRtsaGainCompensation returns the video shift stored for that receiver.
                    // The debug branch instead sets the multiplier directly, with a zero shift.
                    m_RealTimeSAResult.DualVideoShift[i] = m_FeldsparWBDIFReceiver[i].SetRtsaGainCompensation(m_RxGainCompensation[i]);
                    }
                else
                    {
                    m_RealTimeSAResult.DualVideoShift[i] = 0;
                    m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.LinearMultiplier = m_DebugLinearOffset;
                    m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.GainShiftFactor = 0;
                    }

                m_FeldsparWBDIFReceiver[i].SetupFMTFrequencyAndAmplitudeBinOffsets(i, edgeFrequencyBinsCenterOffset,
                                                                                    centerFrequencyBinsCenterOffset,
                                                                                    singleDifFrequencyBins,
                                                                                    IQConfig.TriggerConfig.UserCenterFrequency,
                                                                                    bandwidth,
                                                                                    IQConfig.TriggerConfig.UserAmplitudeOffset,
                                                                                    m_RealTimeSAResult.DualVideoShift[i],
                                                                                    true /* Sets the DR offset */);
                }

            m_RealTimeSAResult.IsDualAcquisition = true;
            m_RealTimeSAResult.DisplayAmplitudeBins = displayAmplitudeBins;
            m_RealTimeSAResult.DisplayFrequencyBins = displayFrequencyBins;
            m_RealTimeSAResult.SingleDifFrequencyBins = singleDifFrequencyBins;
            m_RealTimeSAResult.EdgeFrequencyBinsOffset = edgeFrequencyBinsCenterOffset;
            m_RealTimeSAResult.CenterFrequencyBinsOffset = centerFrequencyBinsCenterOffset;
            // The single-receiver video shift reported is receiver 0's.
            m_RealTimeSAResult.VideoShift = m_RealTimeSAResult.DualVideoShift[0];

            // Set after all receivers are configured, so the trigger mode is always FMT positive
            // sense, whatever the caller chose.
            IQConfig.TriggerConfig.TriggerMode = TriggerModeEnum.FMT_Sense_Positive;
            }

        protected virtual double LimitIFBw(double bw, bool extendFlatness)
            {
            // Get DifCapabilities for the given extendFlatness setting.
            DifCapabilitiesSpecifier specifier = new DifCapabilitiesSpecifier(IFTypes.DIF, extendFlatness);
            DifCapabilitiesContainer capabilities = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(specifier);

            // Limit custom IF bandwidth first to the base limit
            bw = base.LimitIFBw(bw);

            // Limit to individual real-time IF bandwidth
            if (bw > capabilities.MaxRealTimeIFBw)
                {
                bw = capabilities.MaxRealTimeIFBw;
                }

            return (bw);
            }

        protected virtual double LimitSampleTime(double st, bool extendFlatness)
            {
            FeldsparWBDIFReceiver rx = m_FeldsparWBDIFReceiver[0];     // The block factory should have the same/similar Rx depending on the hardware
                                                                           //Get the receiver here and base it on that
            // Get DifCapabilities for the given extendFlatness setting.
            DifCapabilitiesSpecifier specifier = new DifCapabilitiesSpecifier(IFTypes.DIF, extendFlatness);
            DifCapabilitiesContainer capabilities = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(specifier);

            // Limit custom sample time first to the base limit
            st = base.LimitSampleTime(st);

            // IF bandwidth is derived from the sample time, and the sample time is raised when
            // that bandwidth is too wide. With ratio 1.25 and a 100e6 limit, 5e-9 s gives 160e6,
            // so the sample time becomes 1/125e6 = 8e-9 s.
            double ifBW = 1 / (rx.OverSampleRatio * st);

            if (ifBW > capabilities.MaxRealTimeIFBw)
                {
                st = 1 / (capabilities.MaxRealTimeIFBw * rx.OverSampleRatio);
                }

            return (st);
            }

        protected bool ShutdownRTSA(WaitHandle handle)
            {
            DelayWaitHandle timeoutLimit = null;
            // One deadline covers every receiver: 0.2 seconds with no abort link, or 2 seconds
            // tied to the abort handle. Each StopRTSA and GetRawData call gets only the time that
            // remains.
            if (handle == null)
                {
                timeoutLimit = new DelayWaitHandle(false, 0.2);
                }
            else
                {
                timeoutLimit = new DelayWaitHandle(2.0, handle as EventWaitHandle);
                }
            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                if (m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.StopRTSA(timeoutLimit))
                    {
                    // In manual-swap mode, after a successful stop, the last histogram,
                    // overflow-histogram and 2048-point spectrum data are read raw from each
                    // receiver straight into the result buffers.
                    if ((m_RealTimeSAConfig.IsActive(ActiveResults.Histogram)) &&
                        (!m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.AutoSwapping))
                        {
                        ArraySegment<int> histogramRaw = new ArraySegment<int>((int[])m_RealTimeSAResult.HistogramSignal.Data.Buffer, m_RealTimeSAResult.HistogramSignal.Data.Offset, m_RealTimeSAResult.HistogramSignal.HistogramMemorySize);
                        ArraySegment<int> overflowHistogramRaw = new ArraySegment<int>((int[])m_RealTimeSAResult.OverflowHistogramSignal.Data.Buffer, m_RealTimeSAResult.OverflowHistogramSignal.Data.Offset, m_RealTimeSAResult.OverflowHistogramSignal.HistogramMemorySize);
                        // Get the histogram data since we're not 
                        m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.GetRawData(1, histogramRaw, (int)(timeoutLimit.TimeRemainingMs), handle);
                        m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.GetRawData(0, overflowHistogramRaw, (int)(timeoutLimit.TimeRemainingMs), handle);
                        }
                    if ((m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum))
                        && (!m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.AutoSwapping))
                        {
                        ArraySegment<int> spectrumRaw = new ArraySegment<int>((int[])m_RealTimeSAResult.SpectrumSignal.Data.Buffer, m_RealTimeSAResult.SpectrumSignal.Data.Offset, 2048);
                        m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.GetRawData(1, spectrumRaw, (int)(timeoutLimit.TimeRemainingMs), handle);
                        }
                    }
                // Spectrogram IO is stopped, and polling disabled with a rate of 0, only when
                // tracking runs with auto swapping or when FMT runs.
                bool aborted = m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Tracking) &&
                               m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.AutoSwapping;
                bool fmtKill = m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.FMT);
                if (aborted || fmtKill)
                    {
                    // Terminate the files in SW only once in FMT/Tracking mode.
                    m_FeldsparWBDIFReceiver[i].StopRTSASpectrogramIO();
                    m_FeldsparWBDIFReceiver[i].SetRTSAPollRate(0, (uint)ReceiverEvents.BufferSwap, null);
                    }

                // Counters are read before ResetRTSA, so the final slice counts survive the reset.
                if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
                    {
                    ReadSwapCounter(i, FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram);
                    }
                if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                    {
                    ReadSwapCounter(i, FeldsparWBDIFRealTimeSAGenerator.CounterType.pvt);
                    }

                m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.ResetRTSA();
                }
            return true;
            }


        /// <summary>
        /// Configures the receiver after scaling, gains and Rx gain compensation are known.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        protected override SacqReturnCODE StartReceiver(AbortHandler abortHandler, int whichReceiver)
            {
            FeldsparWBDIFReceiver rxApi = m_FeldsparWBDIFReceiver[whichReceiver];
            SacqRealTimeSATriggerConfig triggerConfig = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;
            // Spectrogram IO is used only for tracking with auto swapping, and PvT IO only for
            // FMT.
            bool hasSpect = rxApi.ReceiverApi.ReceiverApi.RTSA.AutoSwapping;
            hasSpect = (rxApi.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Tracking) && hasSpect);
            bool hasPvT = rxApi.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.FMT);
            bool clkBufs = rxApi.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.ICLK);
            if (hasSpect || hasPvT)
                {
                rxApi.SetRTSABufferMode(hasSpect, hasPvT, clkBufs, abortHandler);
                // Spectrogram IO starts at m_CaptureOffset, so slice numbering continues after
                // re-arms.
                rxApi.StartRTSASpectrogramIO(m_RealTimeSAConfig.NumberOfSpectrogramSlices, triggerConfig.UpdatesPerTrigger, m_CaptureOffset, m_RealTimeSAConfig.HistogramUpdateRate, abortHandler);
                uint slices = m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn;
                if (hasSpect)
                    {
                    slices = m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;
                    }
                // Polling is set only for update rates under 1 ms with more than 10 slices: a rate
                // of 0.0005 with 100 slices gives 0.0005 × 1000 × 100 = 50.
                if (m_RealTimeSAConfig.HistogramUpdateRate < 0.001 && slices > 10)
                    {
                    rxApi.SetRTSAPollRate((uint)(m_RealTimeSAConfig.HistogramUpdateRate * 1000 * slices), (uint)ReceiverEvents.BufferSwap, abortHandler);
                    }
                }
            SacqReturnCODE base_rc = base.StartReceiver(abortHandler, whichReceiver);
            return base_rc;
            }

        private bool NewTriggerRequired(int whichReceiver, int loopCount, bool arming)
            {
            SacqRealTimeSATriggerConfig triggerConfig = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;
            FeldsparWBDIFReceiver rxApi = m_FeldsparWBDIFReceiver[whichReceiver];
            // No re-arm is ever requested on loop 0 or without a real-time trigger config.
            if ((loopCount != 0) && (triggerConfig != null))
                {
                if (rxApi.ReceiverApi.ReceiverApi.RTSA.AutoSwapping == false)
                    {
                    // Manual-swap mode re-arms every UpdatesPerTrigger loops; with 10, that is
                    // loops 10, 20 and so on. When arming with an FMT trigger it returns false,
                    // because NewFMTPollRequired handles that case.
                    if ((triggerConfig.UpdatesPerTrigger != 0) &&
                        ((loopCount % triggerConfig.UpdatesPerTrigger) == 0))
                        {
                        if (!arming)
                            {
                            return true;
                            }
                        else
                            {
                            if (rxApi.ReceiverApi.ReceiverApi.RTSA.AutoSwapping == false &&
                                m_RealTimeSAConfig.TriggerConfig.TriggerType != TriggerSource.FMTTrigger)
                                {
                                return true;
                                }
                            }
                        }
                    }
                else
                    {
                    bool tracesComplete = rxApi.ReceiverApi.ReceiverApi.RTSAPostTriggerComplete();
                    // In auto-swap mode with no spectrogram required and PvT inactive, completion
                    // alone is not enough: a re-arm also needs the loop to be a multiple of
                    // UpdatesPerTrigger.
                    if (tracesComplete && (!m_RealTimeSAConfig.IsRequired(ActiveResults.Spectrogram)) &&
                        (!m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                       )
                        {
                        tracesComplete = false;
                        if ((triggerConfig.UpdatesPerTrigger != 0) &&
                        ((loopCount % triggerConfig.UpdatesPerTrigger) == 0))
                            {
                            return true;
                            }
                        }
                    else
                        {
                        // Added stop on a number of slices for a trigger rearm
                        if (tracesComplete && (m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture != 0))
                            {
                            ReadSwapCounter(whichReceiver, FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram);
                            if (GetSwapNumber(whichReceiver) >= m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture)
                                {
                                tracesComplete = false;
                                }
                            }
                        }
                    return tracesComplete;
                    }
                }

            return false;
            }

        private bool NewFMTPollRequired(int whichReceiver, int loopCount)
            {
            SacqRealTimeSATriggerConfig triggerConfig = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;
            FeldsparWBDIFReceiver rxApi = m_FeldsparWBDIFReceiver[whichReceiver];
            // Only manual-swap mode with an FMT trigger polls: on loop 0 and every
            // UpdatesPerTrigger loops after that. A zero UpdatesPerTrigger means loop 0 only.
            if ((rxApi.ReceiverApi.ReceiverApi.RTSA.AutoSwapping == false) && (m_RealTimeSAConfig.TriggerConfig.TriggerType == TriggerSource.FMTTrigger))
                {
                if (loopCount == 0)
                    {
                    return true;
                    }
                else if ((triggerConfig.UpdatesPerTrigger != 0) &&
                        ((loopCount % triggerConfig.UpdatesPerTrigger) == 0)
                        )
                    {
                    return true;
                    }
                }
            return false;
            }

        private void ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType whichCounter)
            {
            // Refreshes the chosen counter for every receiver.
            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                ReadSwapCounter(i, whichCounter);
                }

            }

        private long ReadSwapCounter(int whichReceiver, FeldsparWBDIFRealTimeSAGenerator.CounterType whichCounter)
            {
            uint currentSwapNumber;
            long swapNumber = 0;

            if (whichCounter == FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram)
                {
                m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Read();
                currentSwapNumber = (uint)m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Counter;
                // Fold back at the physical slice number to match the overload from Physics by both at the value
                if ((m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices != 0) &&
                    (currentSwapNumber > m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices))
                    {
                    currentSwapNumber = (uint)m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices;
                    }
                // A reading below the previous one counts as a wrap. With a last value of 8388600
                // and a new reading of 5, the roll count becomes 1 and the extended number becomes
                // 5 + 8388608 = 8388613.
                if (currentSwapNumber < m_LastSwapRegNumber[whichReceiver])
                    {
                    m_SwapNumberRollCount[whichReceiver]++;
                    if (m_SwapNumberRollCount[whichReceiver] > MAX_ROLLOVERS)
                        {
                        m_SwapNumberRollCount[whichReceiver] = 0;
                        }

                    }

                swapNumber = m_SwapNumber[whichReceiver] = currentSwapNumber + (m_SwapNumberRollCount[whichReceiver] * 8388608u);
                m_LastSwapRegNumber[whichReceiver] = currentSwapNumber;
                }
            else if (whichCounter == FeldsparWBDIFRealTimeSAGenerator.CounterType.pvt)
                {
                m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Read();
                // PvT mirrors the spectrogram handling, with its own register, rollover count and
                // last value.
                currentSwapNumber = (uint)m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Counter;
                // Fold back at the physical slice number to match the overload from Physics by both at the value
                if ((m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices != 0) &&
                    (currentSwapNumber > m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices))
                    {
                    currentSwapNumber = (uint)m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices;
                    }
                if (currentSwapNumber < m_LastPvTSwapRegNumber[whichReceiver])
                    {
                    m_PvTSwapNumberRollCount[whichReceiver]++;
                    if (m_PvTSwapNumberRollCount[whichReceiver] > MAX_ROLLOVERS)
                        {
                        m_PvTSwapNumberRollCount[whichReceiver] = 0;
                        }
                    }

                swapNumber = m_PvTSwapNumber[whichReceiver] = currentSwapNumber + (m_PvTSwapNumberRollCount[whichReceiver] * 8388608u);
                m_LastPvTSwapRegNumber[whichReceiver] = currentSwapNumber;
                }

            return swapNumber;
            }


        private bool RequiredSlicesReceived()
            {
            bool received = false;
            // if numberOfSlices to acquire the data
            if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram) ||
                m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum) ||
                m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
                {
                // Inactive goals stay at long.MinValue, so Math.Max keeps only active ones. For
                // example, histogram 20 with offset 10 gives 11, and spectrogram slice 15 with 8
                // slices gives 13. The swap total must then reach 13.
                long minGoal = 0;
                long minGoal1 = long.MinValue;
                long minGoal2 = long.MinValue;
                if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                    {
                    minGoal1 = m_RealTimeSAConfig.HistogramNumber + 1 - m_RealTimeSAConfig.SpectrogramCaptureOffset;
                    }
                if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum) ||
                    m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
                    {
                    minGoal2 = m_RealTimeSAConfig.SpectrogramSliceNumber + m_RealTimeSAConfig.NumSpectrogramSlicesToReturn - m_RealTimeSAConfig.SpectrogramCaptureOffset;
                    }
                minGoal = Math.Max(minGoal2, minGoal1);

                if (GetMinSwapNumber() >= minGoal)
                    {
                    received = true;
                    }
                }
            else 
                {
                // With none of histogram, spectrum or spectrogram active, only the PvT range
                // decides, measured from the PvT capture offset.
                long minGoal = m_RealTimeSAConfig.PowerVsTimeSliceNumber + m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn - m_RealTimeSAConfig.PvTCaptureOffset;
                if (GetMinPvTSwapNumber() >= minGoal)
                    {
                    received = true;
                    }
                }


            return received;
            }

        private void SetupSliceTimeResults()
            {
            // The mode flags come from receiver 0 and use the same tests as StartReceiver, so
            // slice times match the IO that was started.
            FeldsparWBDIFReceiver rxApi = m_FeldsparWBDIFReceiver[0];
            bool hasSpect = rxApi.ReceiverApi.ReceiverApi.RTSA.AutoSwapping;
            hasSpect = (rxApi.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Tracking) && hasSpect);
            bool hasPvT = rxApi.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.FMT);
            bool clkBufs = rxApi.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.ICLK);

            m_RealTimeSAResult.SliceTimes.SetMode(hasSpect, hasPvT);
            if (hasSpect || hasPvT)
                {
                // Both time tables are cleared from the current capture offset for the full
                // requested slice count, even when only one mode is active.
                m_RealTimeSAResult.SliceTimes.ClearTimes(SliceTimeInfo.SliceType.Spectrogram, (ulong)m_CaptureOffset, m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture);
                m_RealTimeSAResult.SliceTimes.ClearTimes(SliceTimeInfo.SliceType.PvT, (ulong)m_CaptureOffset, m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture);
                }
            }

        #endregion
        }
    }
