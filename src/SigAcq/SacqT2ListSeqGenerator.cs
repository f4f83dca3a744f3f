/*
 * Runs a list-sequence acquisition on the T2 receiver, where each listed acquisition may carry
 * power-accumulation blocks and the receiver firmware steps through them after one trigger setup.
 * Bind looks up hardware by name and Init registers the supported IF paths and creates the two DMA
 * overlap records. The overridden steps are then used in order: EarlyConfigure, LateConfigure
 * (through SetupReceiver), SetupTrigger, ArmTrigger, VerifyTrigger, AutoRetrieval, PostAcquire,
 * DoneWithHw. ComputeIFType stores the bandwidth and sample-rate limits that PreviewIfBandwidth
 * and ComputeSampleRate clip against, so it must run before them. ArmTrigger queues a power-data
 * read that AutoRetrieval waits on and turns into decibel values.
 */
using System;
using System.Linq;
using System.Threading;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    /// <summary>
    /// Holds per-sequence state (config, result, gain and trigger arrays, DMA records) across the
    /// calls of one list sequence; each new sequence overwrites these fields, so calls for two
    /// sequences must not interleave on one instance.
    /// </summary>
    public class SacqT2ListSeqGenerator : SacqListSeqGenerator
    {

        /// <summary>
        /// IF bandwidth limit for automatic video decimation: LimitVideoDecimation picks 2 only for
        /// a flat-top filter at or below this 3 MHz.
        /// </summary>
        protected const double sm_videoDecBWLimit = 3e6;
        /// <summary>
        /// Ratio between sample rate and IF bandwidth: ComputeSampleRate multiplies an IFBW by it
        /// (8 MHz gives 10 MHz) and PreviewIfBandwidth divides a sample rate by it (12.5 MHz gives
        /// 10 MHz).
        /// </summary>
        protected const double sm_OverSampleRatio = 1.25;
        protected const double sm_MediumBandIFBWThesholdInHz = 1e7;
        protected const double sm_MediumBandSampleRateInHz = 1.5e7;
        protected const double sm_WideBandIFBWInHz = 2.5e7;
        protected const double sm_WideBandSampleRateInHz = 4.5e7;
        // Min & Max values for DIF10
        protected const double sm_MaxIFBW_DIF10 = 1.0e7;
        protected const double sm_MaxIFBW_DIF25 = 2.5e7;
        protected const double sm_MaxIFBW_DIF40 = 4.0e7;
        /// <summary>
        /// Per-option sample-rate ceilings, each 1.25 times the matching IFBW limit;
        /// MaximumSupportedSampleRate returns them by BandwidthOption, and ComputeIFType uses the
        /// DIF10 value to decide a switch to DIF25.
        /// </summary>
        protected const double sm_MaxSampleRate_DIF10 = 1.25e7;
        protected const double sm_MaxSampleRate_DIF25 = 3.125e7;
        protected const double sm_MaxSampleRate_DIF40 = 5.0e7;
        // hard coded minimum sample rate
        protected const double sm_MinSampleRate = 10;

        // Power accumulation channels
        protected const Int32 powAccChannel = 0;
        // IQ channel or CaptureMemory
        protected const Int32 iqChannel = 1;

        /// <summary>
        /// Latches bound in Bind and set in SetupReceiver; they are public fields assigned from
        /// outside, and Bind calls Bind on all four, so each must be assigned before Bind runs.
        /// </summary>
        public ManagedLatch ml_CaptureMemorySelect;
        public ManagedLatch ml_CaptureMemoryReset;
        public ManagedLatch ml_DifSourceSelect;
        public ManagedLatch ml_AdcSelect;

        protected T2Receiver m_T2Receiver;
        protected ListSeqTrigger m_ListSeqTrigger;
        protected ToronadoGate m_ToronadoGate;
        protected SAAifSignalRoute m_AifSignalRoute;
        protected IfBwSwitchingGain m_IfBwAlignment;
        protected ToronadoDigitalIf m_DigitalIf;
        protected ToronadoDmaDriver m_DmaDriver;
        protected AdcDither m_AdcDither;
        protected ReceiverFractionalTrigger m_T2FractionalTrigger;
        protected OverloadDetector m_OverloadDetector;
        protected DigitalBusOut m_DigitalBusOut;
        protected HWCapabilitiesContainer m_HWCapabilitiesContainer;
        // Frequency response compensator
        protected FeldsparIfFreqRespCompensator m_DIF25FreqRespCompensator;
        protected FeldsparIfFreqRespCompensator m_DIF40FreqRespCompensator;
        protected FeldsparWBDIFRfFreqRespCompensator m_RfFreqRespCompensator;
        protected FeldsparFlatnessSetCompensator m_FlatnessSetCompensator;
        // DIF Capabilities Manager
        protected DifCapabilitiesManager m_DifCapabilitiesManager;

        // Set by DifCapabilitiesManager
        protected DifCapabilitiesManager.BandwidthOptions m_BandwidthOption;
        /// <summary>
        /// Written by ComputeIFType from the hardware capabilities container for the chosen IF
        /// type; PreviewIfBandwidth and ComputeSampleRate cap against these, so a ComputeIFType
        /// call for the current config must come first.
        /// </summary>
        protected double m_MaxIFBW;
        protected double m_MaxSampleRate;

        protected ToronadoIfBwTables m_IfBwInfoTable;
        protected SacqReceiverConfig m_ReceiverConfig;
        protected SacqListSeqConfig m_Config;
        protected SacqListSeqResult m_Result;
        protected ReceiverInputFilter inputFilter;
        /// <summary>
        /// Overlap records for the control-stream DMA and the power-data DMA read; created once in
        /// Init and reused by ArmTrigger, ReadOverlapPowerData, AutoRetrieval and DoneWithHw for
        /// every sequence.
        /// </summary>
        protected OverlapInfo <Int32> m_ControlStreamDma;
        protected OverlapInfo <Int32> m_PowerDataDma;
        /// <summary>
        /// Raw power buffer filled by the overlapped read, two Int32 entries per sample, so it
        /// holds 2 × m_powerAccumulationCount values.
        /// </summary>
        protected Int32[] m_rawPowerData;
        /// <summary>
        /// Total power-accumulation samples over all acquisitions, summed from PwrAccBlockSize in
        /// ArmTrigger; zero skips both the power read and the power processing in AutoRetrieval.
        /// </summary>
        protected Int32 m_powerAccumulationCount;
        /// <summary>
        /// Reset to 0 in LateConfigure, passed to the receiver setup, and added to the front-end
        /// gain point when PreviewSetupData previews gain compensation.
        /// </summary>
        protected double m_AmpErrorsIfbwGain;
        /// <summary>
        /// Per-acquisition linear gain compensation passed to T2Receiver.SetupReceiver;
        /// LateConfigure converts it into m_RxGainCompensationInDB, which AutoRetrieval adds to
        /// each power result.
        /// </summary>
        protected Double[] m_RxGainCompensation;
        protected Double[] m_RxGainCompensationInDB;
        /// <summary>
        /// Per-acquisition driver trigger adjustment, written by VerifyTrigger as each acquisition
        /// finishes and read back by GetTriggerAdjustment.
        /// </summary>
        protected Double[] m_TriggerAdjustment;

        /// <summary>
        /// Client callbacks copied from the config in EarlyConfigure; ArmTrigger and VerifyTrigger
        /// invoke them directly, so a config must supply all three.
        /// </summary>
        protected DataAvailableDelegate m_DataAvailableDelegate;
        protected AcquisitionCompleteDelegate m_AcquisitionCompleteDelegate;
        protected EventHandler m_SequencePreparedDelegate;

        /// <summary>
        /// Hardware references stay null and the bandwidth option stays B10 until Bind and Init
        /// run; only the receiver config and the IF bandwidth tables are created here.
        /// </summary>
        public SacqT2ListSeqGenerator()
            : base()
        {
            m_T2Receiver = null;
            m_ToronadoGate = null;
            m_Config = null;
            m_Result = null;

            m_BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B10;

            m_ReceiverConfig = new SacqReceiverConfig();
            m_IfBwInfoTable = new ToronadoIfBwTables();
        }

        public DifCapabilitiesManager.BandwidthOptions BandwidthOption
        {
            get { return m_BandwidthOption; }
            set { m_BandwidthOption = value; }
        }

        /// <summary>
        /// Fixed ceiling for the current option, e.g. B25 gives 31.25 MHz, and 0 for any other
        /// option value; unlike m_MaxSampleRate it does not consult the capabilities container.
        /// </summary>
        public double MaximumSupportedSampleRate
        {
            get
            {
                double maxSampleRate = 0.0;
                switch (BandwidthOption)
                {
                    case DifCapabilitiesManager.BandwidthOptions.B10:
                        maxSampleRate = sm_MaxSampleRate_DIF10;
                        break;
                    case DifCapabilitiesManager.BandwidthOptions.B25:
                        maxSampleRate = sm_MaxSampleRate_DIF25;
                        break;
                    case DifCapabilitiesManager.BandwidthOptions.B40:
                        maxSampleRate = sm_MaxSampleRate_DIF40;
                        break;
                }
                return maxSampleRate;
            }
        }

        /// <summary>
        /// Same mapping for IF bandwidth: B10 gives 10 MHz, B25 25 MHz, B40 40 MHz, anything else
        /// 0.
        /// </summary>
        public double MaximumSupportedIFBW
        {
            get
            {
                double maxIFBW = 0.0;
                switch (BandwidthOption)
                {
                    case DifCapabilitiesManager.BandwidthOptions.B10:
                        maxIFBW = sm_MaxIFBW_DIF10;
                        break;
                    case DifCapabilitiesManager.BandwidthOptions.B25:
                        maxIFBW = sm_MaxIFBW_DIF25;
                        break;
                    case DifCapabilitiesManager.BandwidthOptions.B40:
                        maxIFBW = sm_MaxIFBW_DIF40;
                        break;
                }
                return maxIFBW;
            }
        }

        /// <summary>
        /// False until Bind finds a ListSeqTrigger, then follows that trigger's own ValidHardware
        /// check.
        /// </summary>
        public override Boolean ValidHardware
        {
            get
            {
                return (m_ListSeqTrigger != null) && m_ListSeqTrigger.ValidHardware;
            }
        }


        public override SacqBaseConfig CurrentConfig
        {
            get { return m_Config; }
        }

        public override SacqBaseResult CurrentResult
        {
            get { return m_Result; }
        }

        /// <summary>
        /// Looks up each object by name; the as casts leave a field null when the object is absent
        /// or of another type, while the explicit casts for IfBwSwitchingGain and AdcDither throw
        /// InvalidCastException on a mismatch. SetupReceiver, ArmTrigger and Init call m_T2Receiver
        /// and m_ListSeqTrigger directly, so these must resolve.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_T2Receiver = hwMgr.GetHardware("T2Receiver") as T2Receiver;
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
            m_ListSeqTrigger = hwMgr.GetHardware("ListSeqTrigger") as ListSeqTrigger;
            m_ToronadoGate = hwMgr.GetHardware("ToronadoGate") as ToronadoGate;
            m_IfBwAlignment = (IfBwSwitchingGain)hwMgr.GetHardware("IfBwSwitchingGain");
            m_DigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            m_DmaDriver = hwMgr.GetHardware("ToronadoDmaDriver") as ToronadoDmaDriver;
            m_T2FractionalTrigger = hwMgr.GetHardware("T2FractionalTrigger") as ReceiverFractionalTrigger;
            m_AdcDither = (AdcDither)hwMgr.GetHardware("AdcDither");
            m_OverloadDetector = hwMgr.GetHardware("T2IQOverloadDetector") as OverloadDetector;
            m_DigitalBusOut = hwMgr.GetHardware("DigitalBusOut") as DigitalBusOut;
            m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerT2") as DifCapabilitiesManager;

            m_DIF25FreqRespCompensator = hwMgr.GetHardware("FeldsparT2DIF25FreqRespCompensator") as FeldsparIfFreqRespCompensator;
            m_DIF40FreqRespCompensator = hwMgr.GetHardware("FeldsparT2DIF40FreqRespCompensator") as FeldsparIfFreqRespCompensator;
            m_RfFreqRespCompensator = hwMgr.GetHardware("FeldsparT2RfFreqRespCompensator") as FeldsparWBDIFRfFreqRespCompensator;
            m_FlatnessSetCompensator = hwMgr.GetHardware("FeldsparT2FlatnessSetCompensator") as FeldsparFlatnessSetCompensator;
            m_BusCtrl = hwMgr.GetHardware("ILBControl") as ILBControl;

            // The latch objects are not created here; each field must already hold an instance or
            // this call throws NullReferenceException.
            this.ml_CaptureMemorySelect.Bind(hwMgr);
            this.ml_CaptureMemoryReset.Bind(hwMgr);
            this.ml_DifSourceSelect.Bind(hwMgr);
            this.ml_AdcSelect.Bind(hwMgr);
        }

        public override void Init()
        {
            // When the options instance is null, only the DIF10 registrations below are made.
            PathModelOptions pathModelOptions = PathModelOptions.Instance;
            // Add to the add the list of supported requests to the
            // DIF capabilities manager
            if (m_DifCapabilitiesManager != null)
            {
                Boolean B25 = false;
                Boolean B40 = false;

                if (pathModelOptions != null)
                {
                    // S40 counts as B25 and DP2 counts as B40 when deciding which IF paths to
                    // register.
                    B25 = pathModelOptions.IsOption("B25") || pathModelOptions.IsOption("S40");
                    B40 = pathModelOptions.IsOption("B40") || pathModelOptions.IsOption("DP2");
                }

                // BandwidthOption is overwritten in the order B10, B25, B40, so after Init it
                // holds the widest option present, and each registration uses the option current
                // at that point.
                BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B10;
                m_DifCapabilitiesManager.AddSupportedRequest("DIF10", IFTypes.DIF10, BandwidthOption, "ListSequence");

                //The B25 option enables either enables DIF25 or DIF10 widebal based on the sample rate.
                if (B25)
                {
                    BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B25;
                    m_DifCapabilitiesManager.AddSupportedRequest("DIF25", IFTypes.DIF25, BandwidthOption, "ListSequence");
                    // With B25 present, DIF10Wide requests are registered under the DIF25 name,
                    // matching ComputeIFType moving a DIF10Wide sequence to DIF25 when a rate
                    // exceeds DIF10 limits.
                    m_DifCapabilitiesManager.AddSupportedRequest("DIF25", IFTypes.DIF10Wide, BandwidthOption, "ListSequence");
                }
                else
                {
                    // Without B25, DIF10Wide is registered under the DIF10 name at the B10 option.
                    m_DifCapabilitiesManager.AddSupportedRequest("DIF10", IFTypes.DIF10Wide, BandwidthOption, "ListSequence");
                }

                if (B40)
                {
                    BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B40;
                    m_DifCapabilitiesManager.AddSupportedRequest("DIF40", IFTypes.DIF40, BandwidthOption, "ListSequence");

                }
            }
            // Max possible
            m_T2Receiver.ReceiverApi.FlatBandwidth = sm_MaxIFBW_DIF40;
            // Both overlap records must exist before ArmTrigger or DoneWithHw, which use them
            // directly; Init also needs m_T2Receiver from Bind.
            m_ControlStreamDma = new OverlapInfo<int>();
            m_PowerDataDma = new OverlapInfo<int>();
        }

        /// <summary>
        /// Accepts only list-sequence requests that do not ask for the BROADBAND IF path.
        /// </summary>
        public override Boolean SupportedAcquisition(SacqBaseConfig config)
        {
            Boolean result = false;
            if ((config.SacqReqType == SacqReqTypes.ListSeqAcq) && (config.IFType != IFTypes.BROADBAND))
            {
                result = true;
            }
            return result;
        }

        // Configure before calling alignment
        public override Boolean EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            // Only InvalidCastException, from a wrong config or result type or a callback of the
            // wrong delegate type, becomes false; other exceptions propagate, and the trigger,
            // gate and bus steps after the try run in either case.
            Boolean configOkay = true;
            try
            {
                //Preview results
                PreviewSetupData(config, result);
                m_Config = (SacqListSeqConfig)config;
                m_Result = (SacqListSeqResult)result;
                Int32 numAcq;
                // Sets m_MaxIFBW and m_MaxSampleRate for this config before any later preview or
                // sample-rate call; the returned type is not kept here.
                ComputeIFType(m_Config);
                // Acquisition count is clamped to the array length, e.g. NumAcquisitions 5 with 3
                // configured entries gives 3 result slots; the same clamp recurs in most loops.
                numAcq = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
                m_Result.Acquisitions = new SacqListSeqAcqResult[numAcq];
                for (Int32 i = 0; i < numAcq; i++)
                {
                    m_Result.Acquisitions[i] = new SacqListSeqAcqResult();
                    // Each acquisition gets NumPowerAccumulations fresh block results, which
                    // AutoRetrieval later writes into.
                    m_Result.Acquisitions[i].PwrAccResults = new SacqListSeqPwrAccResult[m_Config.Acquisitions[i].NumPowerAccumulations];
                    for (Int32 j = 0; j < m_Result.Acquisitions[i].PwrAccResults.Length; j++)
                    {
                        m_Result.Acquisitions[i].PwrAccResults[j] = new SacqListSeqPwrAccResult();
                    }
                }
                // These delegate casts are the other source of InvalidCastException handled below.
                m_DataAvailableDelegate = (DataAvailableDelegate)m_Config.DataAvailableMethod;
                m_SequencePreparedDelegate = m_Config.SequencePreparedMethod;
                m_AcquisitionCompleteDelegate = (AcquisitionCompleteDelegate)m_Config.AcquisitionCompleteMethod;
            }
            catch (InvalidCastException)
            {
                configOkay = false;
            }

            // Disable the triggerSystem before doing alignnment AMD to avoid multiple
            // trigger events after alignment, but before signal path config
            if (m_ListSeqTrigger != null)
            {
                m_ListSeqTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }
            if (m_ToronadoGate != null)
            {
                m_ToronadoGate.ShutdownGate();
            }
            if (this.m_BusCtrl != null)
            {
                this.m_BusCtrl.SyncIo();
            }
            return configOkay;
        }

        // Configure after alignment has been called
        public override Boolean LateConfigure(AbortHandler abortHandler)
        {
            Boolean configOkay = true;
            // Cleared before SetupReceiver so the receiver setup and later previews start with no
            // IF bandwidth gain error.
            m_AmpErrorsIfbwGain = 0.0;

            try
            {
                Int32 numAcquisitions =
                    Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
                // The three arrays are sized per acquisition before SetupReceiver; whatever the
                // receiver setup leaves in m_RxGainCompensation is converted to decibels below.
                m_RxGainCompensation = new Double[numAcquisitions];
                m_RxGainCompensationInDB = new Double[numAcquisitions];
                m_TriggerAdjustment = new Double[numAcquisitions];
                // A false setup returns without DoneWithHw, whereas an exception reports its
                // message and releases the hardware.
                if (!SetupReceiver(m_Config, m_Result, abortHandler))
                {
                    return false;
                }
                for (Int32 i = 0; i < numAcquisitions; i++)
                {
                    // sm_MinSampleRate supplies the factor 10 here, giving 10·log10(g²), the gain
                    // in power decibels: g = 2.0 gives about 6.02 dB, and g = 0 gives negative
                    // infinity.
                    m_RxGainCompensationInDB[i] =
                        sm_MinSampleRate *
                        Math.Log10(m_RxGainCompensation[i] * m_RxGainCompensation[i]);
                }
                // No extra RBW settling is required as yet.
                HadsHardwareSettling.Instance.RBWSettlingTimeSec = 0.0;

                // Reached only when the receiver setup succeeded.
                m_DigitalIf.CurrentAcquisitionType = m_Config.SacqReqType;
            }
            catch (Exception e)
            {
                insertError(ReportEnumType.Error, Convert.ToString(e.Message));
                DoneWithHw();
                configOkay = false;
            }
            return configOkay;
        }

        /// <summary>
        /// No pre-alignment work is done; it always reports success.
        /// </summary>
        public override Boolean PreAlign(AbortHandler abortHandler)
        {
            return true;
        }

        // Prepare trigger sub-system using the settings in the config structure
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            // Setup trigger only on the first signal path
            m_ListSeqTrigger.SetupTrigger(m_Config.TriggerConfig, 0, abortHandler);
            // Uses m_Config.TriggerConfig, which SetupReceiver copied from acquisition 0, so
            // LateConfigure must have run first.
            return SacqReturnCODE.sacqReturnOK;
        }


        // Start trigger system, and arm trigger
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            //Initiate DMA read from Control Stream Memory in the Receiver firmware - listseq stops running if this is not done
            m_ControlStreamDma.WaitForCompletion = false;
            // Not waited on here because WaitForCompletion is false; DoneWithHw later cleans up
            // this overlap.
            m_T2Receiver.StartControlStream(abortHandler, m_ControlStreamDma);
            Int32 numAcq;
            Int32 i;
            // Power sample total sums PwrAccBlockSize over each acquisition's clamped blocks, e.g.
            // two acquisitions with blocks {100} and {50, 50} give 200.
            numAcq = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
            m_powerAccumulationCount = 0;
            for (i = 0; i < numAcq; i++)
            {
                SacqListSeqAcqConfig acqConfig = m_Config.Acquisitions[i];
                Int32 pwrAccCount = Math.Min(acqConfig.NumPowerAccumulations, m_Config.Acquisitions[i].PowerAccumulations.Length);
                for (Int32 j = 0; j < pwrAccCount; j++)
                {
                    m_powerAccumulationCount += m_Config.Acquisitions[i].PowerAccumulations[j].PwrAccBlockSize;
                }
            }
            if (abortHandler.abortRequested())
            {
                return SacqReturnCODE.sacqReturnABORTED;
            }
            // Tells the client the sequence is prepared, with null sender and arguments, after the
            // control stream starts and before the trigger is armed.
            m_SequencePreparedDelegate(null, null);
            if (abortHandler.abortRequested())
            {
                return SacqReturnCODE.sacqReturnABORTED;
            }
            // Arms on path 1, while SetupTrigger used path 0; a false return gives
            // sacqReturnFAILURE before any power read is queued.
            if (!m_ListSeqTrigger.ArmTrigger(m_Config.TriggerConfig, 1, abortHandler))
            {
                return SacqReturnCODE.sacqReturnFAILURE;
            }
            // Verify trigger is armed before doing this
            if (m_powerAccumulationCount > 0)
            {
                // Starts the overlapped power read that AutoRetrieval later waits on; with no
                // power samples no read is issued.
                ReadOverlapPowerData(abortHandler);
            }
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Polls the firmware sequence step; for each newly finished acquisition it first fills
        /// that result and calls the acquisition-complete callback, then on a later pass offers the
        /// data to the data-available callback, and with nothing new it blocks in
        /// WaitForSequenceStep. It returns OK only once the step equals the acquisition count and
        /// retrieval is complete, meaning the client returned -1 or was notified after the sequence
        /// finished.
        /// </summary>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE result = SacqReturnCODE.sacqReturnOK;
            Boolean sequenceComplete;
            Receiver receiverApi = m_T2Receiver.ReceiverApi.ReceiverApi;
            Int32 numAcq = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
            // Number of acquisitions reported as completed by the Light Speed Sequencer State ML)
            // Note: numDataAvailable = numAcquisitionsCompleted - 1, since there is a few
            // microseconds delay between trigger and the data availability flag being set.
            Int32 numAcquisitionsCompleted = 0;
            // Number of acquisitions processed in the driver loop
            Int32 numDataAvailable = 0;

            // This loop - reads the number of sequences done
            // - calls the apps call back to process a prior acqiuisition
            // - readies the driver for the next acquisition
            Boolean retrievalComplete = false;
            // Count the client has accepted so far, as returned by the data-available callback; a
            // return of -1 marks retrieval complete.
            Int32 numNotificationAccepted = 0;
            do
            {
                // Get the sequence step 
                numAcquisitionsCompleted = m_T2Receiver.ReceiverApi.ReceiverApi.ReadUserRegister((Int32)Receiver.UserRegisters.SACQ_CURRENT_LSS_SEQ_STEP);

                // Sequence step must be in range [0, numAcq]
                // ListSequencer firmware increments its sequence step after the first acquisition is done.
                // This means the sequence step could be 0 if the first acq is not done and numAcq if the
                // last acquistion is done, but sequence step should never be -1 or greater than numAcq
                if ((numAcquisitionsCompleted < 0) || (numAcquisitionsCompleted > numAcq))
                {
                    return SacqReturnCODE.sacqReturnFAILURE;
                }

                if (abortHandler.abortRequested())
                {
                    return SacqReturnCODE.sacqReturnABORTED;
                }

                // Trace with two acquisitions: step 1 read with nothing processed fills result 0
                // and fires the completion callback; the next pass notifies the client with (0,
                // 0); step 2 fills result 1; the next pass notifies with (1, 1) while complete,
                // setting retrievalComplete, and the pass after that returns OK.
                sequenceComplete = (numAcquisitionsCompleted == numAcq);
                if (sequenceComplete)
                {
                    // Last acquisition is done
                    // Note that it is not necessary that all date for last acq is available in this loop
                    if (retrievalComplete)
                    {
                        // All data is captured
                        return SacqReturnCODE.sacqReturnOK;
                    }
                }
                // A client that returns less than numDataAvailable is asked again on the next
                // pass, because continue skips the wait and goes straight to the loop test, where
                // result still holds the last FillAcqResult code.
                if (!retrievalComplete && numNotificationAccepted < numDataAvailable)
                {
                    // Client app callback: ask client app code if we can process the next acquired block
                    numNotificationAccepted = m_DataAvailableDelegate(numAcquisitionsCompleted - 1, numDataAvailable - 1, m_Result);
                    // if the app reports that it has not done with the last notification,
                    // ask it again in the next loop. Otherwise, if we have already have notified that
                    // data is available for the last acquisition, retreival is complete.
                    retrievalComplete = ((numNotificationAccepted == -1) || sequenceComplete);

                    if (abortHandler.abortRequested())
                    {
                        return SacqReturnCODE.sacqReturnABORTED;
                    }
                    continue;
                }
                else if (numAcquisitionsCompleted > numDataAvailable)
                {
                    // An acquistion has completed since we last checked
                    // Driver soft trigger adjustment 
                    Double timeToSacqRead;
                    Double driverTimeAdjust;
                    // numDataAvailable is the zero-based index of the oldest finished but
                    // unprocessed acquisition, so acquisitions are processed strictly in order,
                    // one per pass.
                    Int32 readSacqStepIndexZBased = numDataAvailable;
                    // Uses sweep mode with this acquisition's capture segment and capture
                    // settings; only the driver adjustment is kept, timeToSacqRead is discarded.
                    receiverApi.GetTriggerAdjustments((Int32)ReceiverChannel.SweepModes.Sweep, m_Config.Acquisitions[readSacqStepIndexZBased].CaptureSegment, m_Result.Acquisitions[readSacqStepIndexZBased].CaptureSettings, out timeToSacqRead, out driverTimeAdjust);
                    m_TriggerAdjustment[readSacqStepIndexZBased] = driverTimeAdjust;

                    // Driver processes the acq (Load Data, ADC overange detection, Power Accumulations etc.)
                    result = FillAcqResult(readSacqStepIndexZBased, abortHandler);
                    if (result != SacqReturnCODE.sacqReturnOK)
                    {
                        return result;
                    }
                    if (abortHandler.abortRequested())
                    {
                        return SacqReturnCODE.sacqReturnABORTED;
                    }

                    // Called before numDataAvailable advances, so the client gets the index that
                    // was just filled.
                    m_AcquisitionCompleteDelegate(readSacqStepIndexZBased, m_Result);
                    numDataAvailable++;

                    if (abortHandler.abortRequested())
                    {
                        return SacqReturnCODE.sacqReturnABORTED;
                    }
                    continue;
                }
                // Nothing new to process or notify, so block until the next receiver event for the
                // current step; a timeout, abort or failure code ends the loop and is returned.
                result = WaitForSequenceStep(numAcquisitionsCompleted, abortHandler);
            } while (result == SacqReturnCODE.sacqReturnOK);
            return result;
        }

        /// <summary>
        /// Waits for the power read queued by ArmTrigger, turns each accumulation block into a
        /// decibel value in the result signal, writes final per-acquisition values, then waits
        /// until the firmware done register reads 30 or an abort is requested. It returns false
        /// only when the overlap wait fails; exceptions in the power processing are ignored.
        /// </summary>
        public override Boolean AutoRetrieval(AbortHandler abortHandler)
        {
            if (m_Result != null)
            {
                // Overrange flags are combined by OR below, so the sequence-level flag is cleared
                // first.
                m_Result.ADCOverRange = false;
            }
            if (m_powerAccumulationCount != 0)
            {
                try
                {
                    Double[] scaledAccPowerData = new Double[m_powerAccumulationCount];
                    Int32 indexTotPwrAcc = 0;
                    Int32 pwrResultIndex = 0;
                    // The using block disposes the port context for the power-data overlap on
                    // every exit, including the early false return and exceptions.
                    using (DriverPortContext context = new DriverPortContext(
                                this.m_T2Receiver.ReceiverApi.DevicePort, abortHandler,
                                this.m_PowerDataDma, DriverPortContext.OverlapType.readOverlap))
                    {
                        // Waits with -1 as the limit; a false result abandons retrieval with
                        // false.
                        if (!m_T2Receiver.ReceiverApi.DevicePort.WaitForReadOverlapDone(-1))
                        {
                            return false;
                        }

                        // Walks blocks in the same order ArmTrigger summed them, so indexTotPwrAcc
                        // moves through the buffer block by block.
                        Int32 numAcq = this.m_Config.NumAcquisitions;
                        for (Int32 i = 0; i < numAcq; i++)
                        {
                            Int32 numPwrAcc = this.m_Config.Acquisitions[i].NumPowerAccumulations;
                            for (Int32 j = 0; j < numPwrAcc; j++)
                            {
                                Double accPower = 0.0;

                                Double normAccMaxValue = this.m_Result.Acquisitions[i].PwrAccResults[j].ScaleFactor;
                                Int32 pwrAccSamples = this.m_Config.Acquisitions[i].PowerAccumulations[j].PwrAccBlockSize;

                                // Each sample spans two Int32 entries, so a block starting at
                                // sample s with n samples covers raw entries 2s to 2s+2n-1; e.g.
                                // the second block of {100, 50} starts at entry 200.
                                ArraySegment<Int32> rawPwrData =
                                    new ArraySegment<Int32>(m_rawPowerData, indexTotPwrAcc * 2, pwrAccSamples * 2);

                                ArraySegment<Double> scaledPwrData =
                                    new ArraySegment<Double>(scaledAccPowerData, indexTotPwrAcc, pwrAccSamples);
                                Boolean accumulatedPowerAdcOverloaded = false;
                                // Writes the block's scaled values into the matching slice of
                                // scaledAccPowerData, normalised by the result's ScaleFactor, and
                                // may set the overload flag.
                                ReceiverChannel.ScaleData(rawPwrData, scaledPwrData,
                                    ReceiverChannel.DataTypes.dataIQ, ReceiverChannel.DataSizes.dataSizeFloat,
                                    normAccMaxValue, ref accumulatedPowerAdcOverloaded);

                                // Sums the block's scaled values while advancing indexTotPwrAcc to
                                // the next block's start.
                                for (Int32 k = 0; k < pwrAccSamples; k++)
                                {
                                    accPower += scaledAccPowerData[indexTotPwrAcc];
                                    indexTotPwrAcc++;
                                }
                                this.m_Result.Acquisitions[i].PwrAccResults[j].ADCOverRange = accumulatedPowerAdcOverloaded;
                                // Overload is carried upward by OR: block, then acquisition, then
                                // the whole sequence.
                                this.m_Result.Acquisitions[i].ADCOverRange = this.m_Result.Acquisitions[i].ADCOverRange | accumulatedPowerAdcOverloaded;
                                this.m_Result.ADCOverRange = this.m_Result.ADCOverRange | accumulatedPowerAdcOverloaded;

                                //Compute power mean value and coveret into log scale
                                ((DSPSignal)m_Result.Signal).DefaultData[pwrResultIndex] = sm_MinSampleRate *
                                    Math.Log10((accPower / pwrAccSamples)) + sm_MinSampleRate + m_RxGainCompensationInDB[i];


                                // pwrResultIndex counts blocks across all acquisitions, so each
                                // block's value 10·log10(sum / n) + 10 + gain in dB lands in the
                                // next signal slot; e.g. mean 1.0 with 6.02 dB gain stores 16.02.
                                pwrResultIndex++;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // Recomputed so the IF type and the m_MaxIFBW and m_MaxSampleRate limits match this
            // config before the final results below.
            this.m_Result.ActualIFType = ComputeIFType(this.m_Config);

            # region Preview Missing Data
            // Replaces preview values with final ones for each acquisition and block, using the
            // sample rates and IFBWs that SetupReceiver resolved into this config.
            for (Int32 i = 0; i < Math.Min(this.m_Config.NumAcquisitions, this.m_Config.Acquisitions.Length); i++)
            {
                this.m_Result.Acquisitions[i].PreviewOnly = false;
                this.m_Result.Acquisitions[i].AcquiredPoints = this.m_Config.Acquisitions[i].AcquisitionPoints;
                this.m_Result.Acquisitions[i].ActualIFBW = this.PreviewIfBandwidth(this.m_Config.Acquisitions[i].IFBW, 1.0 / this.m_Config.Acquisitions[i].SampleRate, this.m_Config.IfBwType, false, this.m_Result.ActualIFType, this.m_Config.ArbitrarySampleRate);
                this.m_Result.Acquisitions[i].ActualSamplePeriod = 1.0 / this.ComputeSampleRate(this.m_Config.Acquisitions[i].IFBW, this.m_Config.Acquisitions[i].SampleRate, this.m_Result.ActualIFType);
                this.m_Result.Acquisitions[i].ActualGainCompensation = m_RxGainCompensation[i];
                for (Int32 j = 0; j < this.m_Config.Acquisitions[i].NumPowerAccumulations; j++)
                {
                    this.m_Result.Acquisitions[i].PwrAccResults[j].ActualIFBW = this.PreviewIfBandwidth(this.m_Config.Acquisitions[i].PowerAccumulations[j].IFBW, 1.0 / this.m_Config.Acquisitions[i].PowerAccumulations[j].SampleRate, this.m_Config.IfBwType, false, this.m_Result.ActualIFType, this.m_Config.ArbitrarySampleRate);
                    this.m_Result.Acquisitions[i].PwrAccResults[j].ActualSamplePeriod = 1.0 / ComputeSampleRate(this.m_Config.Acquisitions[i].PowerAccumulations[j].IFBW, this.m_Config.Acquisitions[i].PowerAccumulations[j].SampleRate, this.m_Result.ActualIFType);
                }
            }
            #endregion

            //Read register success code and validate to ensure processing completion
            Boolean timeout = false;
            // Loops on the read-all-done event until the done register reads 30 or an abort is
            // requested; exceptions from the wait are ignored and the register is read again.
            while ((abortHandler.abortRequested() == false) && (m_T2Receiver.ReceiverApi.ReceiverApi.ReadUserRegister((Int32)Receiver.UserRegisters.SACQ_CURRENT_LSS_SEQ_DONE) != 30))
            {
                timeout = false;
                try
                {
                    //Wait for the SUPS_EVENT_BIT_READ_REGISTER_READY event that is triggered by the receiver defined in IniToronado.cpp
                    m_T2Receiver.ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.readAllDone, -1, abortHandler.getAbortEvent(ref timeout));
                }
                catch (Exception)
                {
                }
                finally
                {
                    abortHandler.releaseAbortEvent();
                }
            } // while

            return true;
        }
        /// <summary>
        /// Passes the sequence-level overrange flag from AutoRetrieval to the overload detector,
        /// when one was bound.
        /// </summary>
        public override Boolean PostAcquire()
        {
            if (m_OverloadDetector != null)
            {
                m_OverloadDetector.UpdatedStatus = m_Result.ADCOverRange;
                m_OverloadDetector.ReportStatus();
            }

            return true;
        }

        /// <summary>
        /// This method is called after data has been retrieved from all acquisitions
        /// This method is used to free resources used during acquisition
        /// </summary>
        /// <returns></returns>
        public override Boolean FinalPostProcess()
        {
            Boolean result = true;

            return result;
        }
        /// <summary>
        /// Cleans up the control-stream and power-data overlaps, stops receiver activity and
        /// re-applies receiver settings when the done register is not 30, ignoring failures of that
        /// apply; it then shuts down the trigger and flushes the flatness compensator.
        /// LateConfigure calls it on failure, and when it completes it returns true.
        /// </summary>
        public override Boolean DoneWithHw()
        {
            Boolean result = true;

            // Make sure the rest of the system knows that we are not using
            // trigger system, dac arm etc.
            if (m_T2Receiver != null)
            {
                using (DriverPortContext context = new DriverPortContext(
                      this.m_T2Receiver.ReceiverApi.DevicePort, null,
                      this.m_ControlStreamDma, DriverPortContext.OverlapType.writeOverlap))
                {
                    this.m_T2Receiver.ReceiverApi.DevicePort.PostAcqCleanup();
                    using (DriverPortContext power_context = new DriverPortContext(
                        this.m_T2Receiver.ReceiverApi.DevicePort, null,
                        this.m_PowerDataDma, DriverPortContext.OverlapType.readOverlap))
                    {
                        this.m_T2Receiver.ReceiverApi.DevicePort.PostAcqCleanup();
                        // Stop all Receiver activity (DMA etc.)
                        this.m_T2Receiver.Stop();
                        Receiver.FeldsparTapCount = 1024;
                        if (m_T2Receiver.ReceiverApi.ReceiverApi.ReadUserRegister((Int32)Receiver.UserRegisters.SACQ_CURRENT_LSS_SEQ_DONE) != 30)
                        {
                            try
                            {
                                this.m_T2Receiver.ReceiverApi.ReceiverApi.Apply(true);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            //This de-selects the trigger source, so that the next acquisition type
            //can alter settings if required.
            if (null != m_ListSeqTrigger)
            {
                m_ListSeqTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            if (m_FlatnessSetCompensator != null)
            {
                m_FlatnessSetCompensator.Flush();
            }
            return result;
        }

        /// <summary>
        /// Fills a result with predicted values: IF type, per-acquisition IFBW, sample period and
        /// gain compensation, and per-block IFBW and sample period. Any exception, including a
        /// wrong config or result type, gives false; through ComputeIFType it also updates
        /// m_MaxIFBW and m_MaxSampleRate.
        /// </summary>
        public override Boolean PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            Boolean previewSetupDataOk = true;

            try
            {
                SacqListSeqConfig cfg = (SacqListSeqConfig)config;
                SacqListSeqResult res = (SacqListSeqResult)result;

                res.ActualIFType = ComputeIFType(cfg);
                
                Int32 numAcq = Math.Min(
                    cfg.NumAcquisitions, cfg.Acquisitions.Length);
                
                // An existing array is kept only when its length already matches the clamped
                // count; its entries are still replaced with new objects below.
                if (res.Acquisitions == null ||
                    (res.Acquisitions != null && res.Acquisitions.Length != numAcq))
                {
                    res.Acquisitions = new SacqListSeqAcqResult[numAcq];
                }

                for (Int32 i = 0; i < numAcq; i++)
                {
                    res.Acquisitions[i] = new SacqListSeqAcqResult();
                    SacqListSeqAcqConfig acqConfig = cfg.Acquisitions[i];
                    SacqListSeqAcqResult acqResult = res.Acquisitions[i];
                    Int32 numPwrAccumSums = Math.Min(
                        acqConfig.NumPowerAccumulations, acqConfig.PowerAccumulations.Length);
                    if (acqResult.PwrAccResults == null ||
                        (acqResult.PwrAccResults != null && acqResult.PwrAccResults.Length != numPwrAccumSums))
                    {
                        acqResult.PwrAccResults = new SacqListSeqPwrAccResult[numPwrAccumSums];
                    }
                    // Same value on every pass, since it depends only on the sequence-level
                    // config.
                    result.ActualVideoDecimation = LimitVideoDecimation(config);

                    // Passes IfWideMax where AutoRetrieval and FillAcqResult pass false;
                    // PreviewIfBandwidth reads neither ifWideMax nor ifPath, so this does not
                    // change the result.
                    acqResult.ActualIFBW = PreviewIfBandwidth(acqConfig.IFBW, 1.0 / acqConfig.SampleRate,
                        cfg.IfBwType, cfg.IfWideMax, res.ActualIFType, cfg.ArbitrarySampleRate);
                    acqResult.ActualSamplePeriod = 1.0 / ComputeSampleRate(acqConfig.IFBW, acqConfig.SampleRate, res.ActualIFType);
                    // Gain point minus the receiver's flatness video shift plus the IFBW gain
                    // error, which is 0 after LateConfigure clears it.
                    acqResult.ActualGainCompensation = m_T2Receiver.ComputeGainCompensation(
                        acqConfig.FeGainPoint - m_T2Receiver.ReceiverApi.FlatnessVideoShift + m_AmpErrorsIfbwGain);

                    for (Int32 j = 0; j < numPwrAccumSums; j++)
                    {
                        acqResult.PwrAccResults[j] = new SacqListSeqPwrAccResult();
                        SacqListSeqPowerAccConfig pwrConfig = acqConfig.PowerAccumulations[j];
                        SacqListSeqPwrAccResult pwrResult = acqResult.PwrAccResults[j];
                        pwrResult.ActualIFBW =
                            PreviewIfBandwidth(pwrConfig.IFBW, 1.0 / pwrConfig.SampleRate, config.IfBwType,
                                config.IfWideMax, res.ActualIFType, cfg.ArbitrarySampleRate);
                        // Sample period comes from the previewed IFBW; e.g. IFBW 0 with rate 8 MHz
                        // previews IFBW 6.4 MHz, which ComputeSampleRate turns back into 8 MHz,
                        // given the caps allow both.
                        pwrResult.ActualSamplePeriod = 1.0 / ComputeSampleRate(pwrResult.ActualIFBW, pwrConfig.SampleRate, res.ActualIFType);
                    }
                }
            }
            catch (Exception)
            {
                previewSetupDataOk = false;
            }
            return previewSetupDataOk;
        }

        /// <summary>
        /// A positive request is either looked up in the bandwidth table, passed through with a cap
        /// when arbitrary, or raised to 10 MHz or the path maximum when above the table; with no
        /// request it is derived from the sample time. The result is 0 when both inputs are
        /// non-positive or the table lookup fails.
        /// </summary>
        public override double PreviewIfBandwidth(double requestedBw, double requestedSampleTime,
                                                  IfBwTypeSELECT ifBwType, bool ifWideMax, IFTypes ifPath, Boolean arbitrary)
        {
            double actualIfBandwidthInHz = 0.0;
            if (requestedBw > 0)
            {
                // Table path: a request up to the table maximum for this filter type gets the
                // tabulated bandwidth at or above it.
                if (!arbitrary && requestedBw <= this.m_IfBwInfoTable.GetMaxBandwidth(ifBwType))
                {
                    // Step 3: Determine IF bandwidth
                    // Set requested IFBW from user, then call SelectIfBandwidth(), which will select the actual IFBW
                    // as >= the requested IFBW. (It should call this N + 1 times, where N = the
                    // number of tables used (where N >= 1), to select the widest possible bandwidth.)
                    Boolean result;
                    ToronadoIfBwInfo info = new ToronadoIfBwInfo();
                    result = this.m_IfBwInfoTable.GetIfBwInfo(ref info, requestedBw, ifBwType);
                    if (result)
                    {
                        actualIfBandwidthInHz = info.ifBw;
                    }
                }
                else if (arbitrary)
                {
                    actualIfBandwidthInHz = requestedBw;
                    if (actualIfBandwidthInHz > this.m_MaxIFBW)
                    {
                        actualIfBandwidthInHz = m_MaxIFBW;
                    }
                }
                else
                {
                    // A non-arbitrary request above the table maximum becomes 10 MHz when within
                    // the DIF10 limit, otherwise the path maximum set by ComputeIFType.
                    if (requestedBw <= sm_MaxIFBW_DIF10)
                    {
                        actualIfBandwidthInHz = sm_MaxIFBW_DIF10;
                    }
                    else
                    {
                        actualIfBandwidthInHz = m_MaxIFBW;
                    }
                }
            }
            else if (requestedSampleTime > 0)
            {
                // From sample time: a 12.5 MHz rate (80 ns) gives 12.5e6 / 1.25 = 10 MHz, then the
                // m_MaxIFBW cap applies.
                actualIfBandwidthInHz =
                    1.0 / (requestedSampleTime * sm_OverSampleRatio);
                if (actualIfBandwidthInHz > this.m_MaxIFBW)
                {
                    actualIfBandwidthInHz = m_MaxIFBW;
                }
            }

            return actualIfBandwidthInHz;
        }

        /// <summary>
        /// Returns the value VerifyTrigger stored when acquisition acqNum finished; the index must
        /// be below the acquisition count of the last LateConfigure, or the array access throws.
        /// </summary>
        public override double GetTriggerAdjustment(Int32 acqNum)
        {
            return this.m_TriggerAdjustment[acqNum];
        }

        /// <summary>
        /// Manual mode returns the configured decimation unchanged; automatic mode gives 2 for a
        /// flat-top filter at 3 MHz or less, e.g. 1 MHz flat-top, and 1 otherwise.
        /// </summary>
        protected Int32 LimitVideoDecimation(SacqBaseConfig config)
        {
            Int32 videoDecimation = config.VideoDecimation;
            if (config.VideoDecimationMode == AutoManual.Automatic)
            {
                // For regular lists acq, force auto video decimation to 2. This will instruct the signal processing setup
                // code to configure the video so it will generate fewer data points. We need fewer data points
                // to keep up with the generator if generate short to medium dwell times.
                if (config.IfBwType == IfBwTypeSELECT.ifbwFLATTOP && config.IfBw <= sm_videoDecBWLimit)
                {
                    videoDecimation = 2;
                }
                else
                {
                    videoDecimation = 1;
                }
            }
            return videoDecimation;
        }

        /// <summary>
        /// IFBW wins: a positive IFBW gives 1.25 times it, e.g. 20 MHz yields 25 MHz; otherwise a
        /// positive requested rate is used as is; both are capped at m_MaxSampleRate from
        /// ComputeIFType. With neither, 1.0 is returned, keeping the callers' 1.0 / rate finite.
        /// </summary>
        protected Double ComputeSampleRate(Double requestedIFBW, Double requestedSampleRate, IFTypes ifType)
        {
            Double sampleRate = 0.0;
            if (requestedIFBW > 0.0)
            {
                sampleRate = requestedIFBW * sm_OverSampleRatio;
                if (sampleRate > m_MaxSampleRate)
                {
                    sampleRate = m_MaxSampleRate;
                }
            }
            else if (requestedSampleRate > 0.0)
            {
                sampleRate = requestedSampleRate;
                if (sampleRate > m_MaxSampleRate)
                {
                    sampleRate = m_MaxSampleRate;
                }
            }
            else
            {
                sampleRate = 1.0;
            }
            return sampleRate;
        }

        /// <summary>
        /// Starts from the configured type and upgrades only DIF10Wide to DIF25, only with the B25
        /// or S40 option, and only when some acquisition or block has IFBW above 10 MHz, or IFBW 0
        /// with a rate above 12.5 MHz. It then stores that type's IFBW and sample-rate limits from
        /// the capabilities container.
        /// </summary>
        protected IFTypes ComputeIFType(SacqListSeqConfig listSeqConfig)
        {
            // Determine whether any acquisition (including power listSeqConfig)
            // requires a change ifType from DIF10 to DIF25.
            PathModelOptions pathModelOptions =
                PathModelOptions.Instance;
            Boolean B25 =
                pathModelOptions.IsOption("B25") ||
                pathModelOptions.IsOption("S40");
            IFTypes ifTypeToUse = listSeqConfig.IFType;

            if (listSeqConfig.IFType == IFTypes.DIF10Wide)
            {
                if (B25)
                {
                    Int32 numAcq = Math.Min(
                        listSeqConfig.NumAcquisitions, listSeqConfig.Acquisitions.Length);
                    // The outer test on ifTypeToUse ends the scan after an inner break, which only
                    // leaves the block loop.
                    for (Int32 i = 0; i < numAcq && ifTypeToUse == IFTypes.DIF10Wide; i++)
                    {
                        SacqListSeqAcqConfig acqConfig = listSeqConfig.Acquisitions[i];
                        // An explicit IFBW decides alone; the rate counts only when IFBW is 0,
                        // e.g. IFBW 0 at 20 MHz switches to DIF25 but IFBW 5 MHz at 20 MHz does
                        // not.
                        if (acqConfig.IFBW > sm_MaxIFBW_DIF10 ||
                            (acqConfig.IFBW == 0.0 && acqConfig.SampleRate > sm_MaxSampleRate_DIF10))
                        {
                            ifTypeToUse = IFTypes.DIF25;
                            // Breakout of loop
                            break;
                        }

                        Int32 numPwrAccum =
                            Math.Min(acqConfig.NumPowerAccumulations, acqConfig.PowerAccumulations.Length);
                        for (Int32 j = 0; j < numPwrAccum; j++)
                        {
                            SacqListSeqPowerAccConfig pwrConfig = acqConfig.PowerAccumulations[j];
                            if (pwrConfig.IFBW > sm_MaxIFBW_DIF10 ||
                                (pwrConfig.IFBW == 0.0 && pwrConfig.SampleRate > sm_MaxSampleRate_DIF10))
                            {
                                ifTypeToUse = IFTypes.DIF25;
                                // Breakout of loop
                                break;
                            }
                        }
                    }
                }
            }
            m_MaxIFBW = GetMaximumIFBW(ifTypeToUse);
            m_MaxSampleRate = GetMaximumSampleRate(ifTypeToUse);
            return ifTypeToUse;

        }

        protected Int32 ComputeDecimationRate(SacqListSeqConfig config)
        {
            Int32 decRate = 1;
            return decRate;
        }


        /// <summary>
        /// Copies acquisition 0 into the base receiver config, disables capture DMA, sets the
        /// latches, picks the IF path and ADC, resolves each acquisition's and block's rate and
        /// IFBW in place, routes the external trigger and calls the receiver setup. A missing DMA
        /// driver or unbound latch returns false before ComputeIFType or the receiver setup runs.
        /// </summary>
        protected virtual Boolean SetupReceiver(SacqListSeqConfig listSeqConfig,
                                                                        SacqListSeqResult listSeqResult,
                                                                        AbortHandler abortHandler)
        {

            // Copy first acquisition data into base data structure
            SacqBaseConfig receiverConfig = m_ReceiverConfig;
            SacqBaseConfig config = listSeqConfig;
            // Loads acquisition 0's settings into the base fields of the list config so copyFrom
            // moves them into m_ReceiverConfig.
            Int32 index = 0;
            listSeqConfig.SetBaseFromAcquisition(index);
            receiverConfig.copyFrom(config);

            if (m_DmaDriver == null) return false;

            // Disable DMA to Capture SUpport
            m_DmaDriver.CaptureEnable = false;

            if (ml_CaptureMemorySelect == null || !ml_CaptureMemorySelect.Bound) return false;
            // Setup DMA Destination to Normal Path
            ml_CaptureMemorySelect.Set(1);


            if (ml_DifSourceSelect == null || !ml_DifSourceSelect.Bound) return false;
            // Setup DIF Sources Source to Normal Path
            ml_DifSourceSelect.Set(0);

            if (ml_AdcSelect == null || !ml_AdcSelect.Bound) return false;

            // Select DIF, depends on the sample rates specified in the
            // configuration data structure.

            listSeqConfig.IFType = ComputeIFType(listSeqConfig);

            // The computed type is written back into the config, so an upgraded sequence is DIF25
            // from here on; only DIF40 takes the wide branch, and every other type, DIF25
            // included, sets the receiver up as DIF10Wide on ADC 0.
            if (listSeqConfig.IFType == IFTypes.DIF40)
            {
                m_ReceiverConfig.IFType = IFTypes.DIF40;
                // Both the IQ channel and the power-accumulation channel use the wide-bandwidth IF
                // frequency, and DIF40 response compensation is turned off.
                m_ReceiverConfig.ReceiverChannelConfigArray[iqChannel].CenterFrequency = m_T2Receiver.WideBandwidthIfFrequency;
                m_ReceiverConfig.ReceiverChannelConfigArray[powAccChannel].CenterFrequency = m_T2Receiver.WideBandwidthIfFrequency;
                ml_AdcSelect.Set(1);
                if (m_DIF40FreqRespCompensator != null)
                {
                    //Always disable DIF Correction for the B40 option
                    m_DIF40FreqRespCompensator.DoFreqRespCompensation(false);
                }
            }
            else
            {
                m_ReceiverConfig.IFType = IFTypes.DIF10Wide;
                // Consolidated capture memory will always collect IQAD=0 data, because shmem::T2RawIQLongConsolidated is based on "* (New FastIQADPair *)this."
                m_ReceiverConfig.ReceiverChannelConfigArray[iqChannel].CenterFrequency = m_T2Receiver.LowBandwidthIfFrequency;
                m_ReceiverConfig.ReceiverChannelConfigArray[powAccChannel].CenterFrequency = m_T2Receiver.LowBandwidthIfFrequency;
                //Setup converter source (ADC)
                ml_AdcSelect.Set(0);
                // The narrow branch turns off the DIF25 response compensation instead.
                if (m_DIF25FreqRespCompensator != null)
                {
                    m_DIF25FreqRespCompensator.DoFreqRespCompensation(false);
                }
            }

            //Resolve the default sample rate if using the IFBW to set sample rate (sampleRate == 0.0)
            Int32 numAcq = Math.Min(listSeqConfig.NumAcquisitions, listSeqConfig.Acquisitions.Length);
            // Rate is resolved before IFBW because PreviewIfBandwidth derives bandwidth from 1 /
            // SampleRate when IFBW is 0; e.g. IFBW 0 with rate 10 MHz keeps 10 MHz within the cap
            // and gets IFBW 8 MHz.
            for (Int32 i = 0; i < numAcq; i++)
            {
                SacqListSeqAcqConfig acqConfig = listSeqConfig.Acquisitions[i];

                acqConfig.SampleRate = ComputeSampleRate(acqConfig.IFBW, acqConfig.SampleRate,
                    listSeqConfig.IFType);

                acqConfig.IFBW = PreviewIfBandwidth(acqConfig.IFBW, 1.0 / acqConfig.SampleRate, listSeqConfig.IfBwType,
                    false, listSeqConfig.IFType, listSeqConfig.ArbitrarySampleRate);

                Int32 numPwrAccum = Math.Min(acqConfig.NumPowerAccumulations, acqConfig.PowerAccumulations.Length);
                for (Int32 j = 0; j < numPwrAccum; j++)
                {
                    SacqListSeqPowerAccConfig pwrConfig = acqConfig.PowerAccumulations[j];
                    pwrConfig.SampleRate = ComputeSampleRate(pwrConfig.IFBW, pwrConfig.SampleRate, listSeqConfig.IFType);
                    pwrConfig.IFBW = PreviewIfBandwidth(pwrConfig.IFBW, 1.0 / pwrConfig.SampleRate,
                        listSeqConfig.IfBwType, false, listSeqConfig.IFType, listSeqConfig.ArbitrarySampleRate);
                }
            }

            // Setup routing of external trigger based on the mode. Must be done 
            // before receiver setup where input routing & edges are set up
            m_ListSeqTrigger.SetupRxExtTrigRoute(listSeqConfig);

            // Reads FlatnessSet from m_FlatnessSetCompensator, so that compensator must be bound;
            // the gain array allocated in LateConfigure is passed in here.
            Boolean receiverConfigOk = m_T2Receiver.SetupReceiver(
                m_ReceiverConfig, listSeqConfig, listSeqResult,
                m_RxGainCompensation, m_AmpErrorsIfbwGain,
                m_FlatnessSetCompensator.FlatnessSet,
                abortHandler);


            // Acquisition 0's trigger settings become the sequence trigger used by SetupTrigger,
            // ArmTrigger and DoneWithHw.
            m_Config.TriggerConfig.copyFrom(listSeqConfig.Acquisitions[0].TriggerConfig);

            return receiverConfigOk;
        }

        /// <summary>
        /// Returns 0 when the capabilities container has no entry for the type, which makes the
        /// capped branches of PreviewIfBandwidth yield 0.
        /// </summary>
        protected Double GetMaximumIFBW(IFTypes ifType)
        {
            Double maxIfBandwidth = 0.0;
            DifCapabilitiesContainer difCapability =
                m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(ifType));
            if (difCapability != null)
            {
                maxIfBandwidth = difCapability.MaxIFBw;
            }
            return maxIfBandwidth;
        }

        /// <summary>
        /// Same lookup for sample rate; 0 here caps any positive request in ComputeSampleRate to 0.
        /// </summary>
        protected Double GetMaximumSampleRate(IFTypes ifType)
        {
            Double maxSampleRate = 0.0;
            DifCapabilitiesContainer difCapability =
                m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(ifType));
            if (difCapability != null)
            {
                maxSampleRate = difCapability.MaxSampleRate;
            }
            return maxSampleRate;
        }

        /// <summary>
        /// Queues an overlapped read of all power samples from the power channel into a fresh
        /// buffer of 2 × count entries and returns without waiting; AutoRetrieval waits for and
        /// consumes it.
        /// </summary>
        protected void ReadOverlapPowerData(AbortHandler abortHandler)
        {
            if (m_powerAccumulationCount == 0)
            {
                return;
            }

            m_rawPowerData = new Int32[2 * m_powerAccumulationCount];
            m_PowerDataDma.WaitForCompletion = false;
            using (DriverPortContext context = new DriverPortContext(
                              this.m_T2Receiver.ReceiverApi.DevicePort, abortHandler,
                               this.m_PowerDataDma, DriverPortContext.OverlapType.readOverlap))
            {
                this.m_T2Receiver.ReceiverApi.ReceiverApi.GetRawData(
                    powAccChannel, new ArraySegment<Int32>(m_rawPowerData), -1, null);
            }
        }

        /// <summary>
        /// Recomputes the IF type, then fills one finished acquisition's result from its resolved
        /// config: IFBW, sample period and gain compensation. It returns OK; VerifyTrigger stops on
        /// any other code an override returns.
        /// </summary>
        protected virtual SacqReturnCODE FillAcqResult(Int32 acqIndex, AbortHandler abortHandler)
        {
            SacqListSeqAcqResult result = m_Result.Acquisitions[acqIndex];
            SacqListSeqAcqConfig config = m_Config.Acquisitions[acqIndex];
            m_Result.ActualIFType = ComputeIFType(m_Config);
            result.PreviewOnly = false;
            result.AcquiredPoints = config.AcquisitionPoints;
            result.ActualIFBW = PreviewIfBandwidth(
                config.IFBW, 1.0 / config.SampleRate, m_Config.IfBwType,
                false, m_Result.ActualIFType, m_Config.ArbitrarySampleRate);
            result.ActualSamplePeriod = 1.0 / ComputeSampleRate(
                config.IFBW, config.SampleRate, m_Result.ActualIFType);

            result.ActualGainCompensation = m_RxGainCompensation[acqIndex];

            return SacqReturnCODE.sacqReturnOK;
        }

        // Waits for next sequencer step
        protected SacqReturnCODE WaitForSequenceStep(Int32 acqIndex, AbortHandler abortHandler)
        {
            SacqReturnCODE returnResult = SacqReturnCODE.sacqReturnOK;
            WaitHandle abortEvent;
            // AutoTrigger is multiplied by 1000 and truncated, e.g. 0.5 gives 500; 0 means no auto
            // trigger, so the wait uses -1 and watches only for read-all-done.
            Int32 waitTimeout = (Int32)(m_Config.Acquisitions[acqIndex].TriggerConfig.AutoTrigger * 1000.0);
            ReceiverEvents waitForEvent = ReceiverEvents.readAllDone;

            Int32 triggerTimeout = -1;
            if (waitTimeout != 0)
            {
                // With auto trigger, the wait also ends on the trigger-timeout event, and the
                // trigger config reports a waiting state until the wait returns.
                waitForEvent |= ReceiverEvents.triggerTimeout;
                m_Config.Acquisitions[acqIndex].TriggerConfig.SignalWaitForTriggerState(true);
                triggerTimeout = waitTimeout;
            }
            try
            {
                Boolean timedOut = false;
                abortEvent = abortHandler.getAbortEvent(ref timedOut);
                // Exceptions become return codes: timeout gives TRIGGER_TIMEOUT, abort gives
                // ABORTED, anything else FAILURE; the abort event is released in every case.
                m_T2Receiver.ReceiverApi.ReceiverApi.WaitForEvent(waitForEvent, triggerTimeout, abortEvent);
            }
            catch (Agilent.CommonBaseband.HWControl.TimeoutException)
            {
                returnResult = SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT;
            }
            catch (Agilent.CommonBaseband.HWControl.AbortException)
            {
                returnResult = SacqReturnCODE.sacqReturnABORTED;
            }
            catch
            {
                returnResult = SacqReturnCODE.sacqReturnFAILURE;
            }
            finally
            {
                abortHandler.releaseAbortEvent();
            }
            if (waitTimeout != 0)
            {
                m_Config.Acquisitions[acqIndex].TriggerConfig.SignalWaitForTriggerState(false);
            }
            return returnResult;
        }
    }
}
