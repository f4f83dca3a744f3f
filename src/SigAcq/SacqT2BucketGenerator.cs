/*
 * Drives swept bucket acquisitions on the T2 hardware. Bind looks up the trigger, gate, digital
 * IF, DMA driver, receiver and related devices by name from a hardware manager and binds six
 * latches. Init publishes a swept capability container and subscribes to the DMA driver's
 * incremental updates. For each acquisition, EarlyConfigure stores the bucket config and result.
 * LateConfigure, or LateConfigureForAnalogDemod, then programs the receiver, IF filtering, video
 * processing, timing, capture, trigger and gate from that config, and folds the hardware latencies
 * into TriggerDelaySec. SetupTrigger, ArmTrigger and VerifyTrigger start the gate and trigger, and
 * AutoRetrieval or IncrementalUpdate scales the raw interleaved buckets into the result signals
 * using gain corrections computed during configuration; m_Config, m_Result and m_CaptureConfig
 * carry state between all of these calls, so the configure calls have to come first.
 */
using System;
using System.IO;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.Common.MemoryManager;
using Agilent.SAPhysics.BBIQ;
using Agilent.CommonBaseband.HWControl;
using static Agilent.CommonBaseband.HWControl.Filter;
using Agilent.SAPhysics.Interfaces10;
using Agilent.SAPhysics.Interfaces11;
using Agilent.SAPhysics.Interfaces13;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics;
using Agilent.SAPhysics.DSPSignal;
using HADS;

namespace HADS.SigAcq
{
    /// <summary>
    /// Implements the SacqBucketGenerator steps for T2 bucket captures. Nothing is passed between
    /// steps as parameters: each step reads and updates the instance fields set up by earlier
    /// steps.
    /// </summary>
    public class SacqT2BucketGenerator : SacqBucketGenerator
    {
        /// <summary>
        /// Channel filter tap count used in both the chirp and non-chirp receiver paths. The chirp
        /// channel filter delay is half of it (128). GetFilterTaps sizes its buffer at twice this
        /// value, holding one real and one imaginary value per tap.
        /// </summary>
        private const int tapCount = 256;


        /// <summary>
        /// Memory Select Delegate for latch.
        /// </summary>
        public ManagedLatch ml_CaptureMemorySelect;

        /// <summary>
        /// Select input from the ADC or the Feldspar.
        /// </summary>
        public ManagedLatch ml_DifSourceSelect;

        /// <summary>
        /// Latch bit for ADC function selection.
        /// </summary>
        public ManagedLatch ml_ReconSourceSelect;

        /// <summary>
        /// Latch bit for ADC selection.
        /// </summary>
        public ManagedLatch ml_AdcSelect;

        /// <summary>
        /// Enable for the difwrite clock
        /// </summary>
        public ManagedLatch ml_DifFifoReset;

        /// <summary>
        /// Secondary sample rate clock latch bit.
        /// </summary>
        public ManagedLatch ml_ReSyncDifDspEnable;


        /// <summary>
        /// Overload filter delay counted in receiver channel samples. LateConfigure sets it to 300
        /// when IfBw is at most 390000 or the sweep rate is zero, and otherwise takes it from the
        /// RBW table. It then adds the receiver transit delay before converting the total to sample
        /// clock counts.
        /// </summary>
        protected int m_OverLoadDelayFactor;
        /// <summary>
        /// Resolved in Bind. Init reads HighAvailable from it, so Init needs Bind to have run
        /// first.
        /// </summary>
        protected AdcDither m_AdcDither;

        #region Private Members

        /// <summary>
        /// Digital IF object used throughout. It provides IF bandwidth and video processing setup,
        /// detector layout, channel count, and the Preview delay figures that configuration and
        /// retrieval rely on.
        /// </summary>
        private T2DigitalIf m_T2DigitalIf;
        private T2AdcSystem m_T2AdcSystem;
        private T2Receiver m_T2Receiver;
        /// <summary>
        /// Trigger object. It does timing setup, the latency figures and FirstSampleIndex;
        /// ValidHardware and LateConfigure both require it to be non-null.
        /// </summary>
        private ToronadoTrigger m_ToronadoTrigger;
        private ToronadoGate m_ToronadoGate;
        /// <summary>
        /// DMA driver that owns the capture buffer. It raises the incremental update event and
        /// returns data and the trigger offset to AutoRetrieval and ScaleAndCopy.
        /// </summary>
        private ToronadoDmaDriver m_T2DmaDriver;
        /// <summary>
        /// Converts raw bucket words to scaled values in the result signals, using the combined
        /// gain term built from FeGain and the correction fields.
        /// </summary>
        private ToronadoBucketCompensator m_T2BucketCompensator;
        private SAAifSignalRoute m_AifSignalRoute;
        private ResBwSwitchingGain m_RbwAlignment;
        /// <summary>
        /// Overload detector. LateConfigure programs its mask delays, SetupTrigger arms it, and
        /// CheckOverloadStatus reads it into the result.
        /// </summary>
        private ToronadoOverloadDetector m_OverloadDetector;
        /// <summary>
        /// Trigger-out router. VerifyTrigger turns both trigger outputs off around the CPU gate
        /// fill-up and restores them afterwards, and it is told when measuring starts and stops.
        /// </summary>
        private ToronadoTriggerOutRouter m_TrigOutRouter;
        /// <summary>
        /// Used only when the RF preselector route is ToAtten1dB: SetupTrigger resets its overload,
        /// and CheckOverloadStatus reads it.
        /// </summary>
        private RFPreselInputControl m_rfpreselInputControl;
        private RFPreselector m_rfPreselector;
        private Synthesizer m_Synth;
        private Preselector m_Preselector;
        private ExtSourceControl m_ExtSourceControl;
        private ToronadoVideoOut m_ToronadoVideoOut;
        private HWCapabilitiesContainer m_HWCapabilitiesContainer;
        private Interpolator m_Interpolator;
        private FeldsparInputFilterTaps m_FeldsparInputFilterTaps;

        /// <summary>
        /// Config cast from the base config in EarlyConfigure. LateConfigure writes back into its
        /// trigger, gate and delay fields.
        /// </summary>
        private SacqBucketConfig m_Config;
        /// <summary>
        /// Result cast in EarlyConfigure. It receives the actual IF bandwidth, trigger delay
        /// remainder, scaled signals and overload flags.
        /// </summary>
        private SacqBucketResult m_Result;

        /// <summary>
        /// Capture settings for the DMA driver. They are rebuilt by LateConfigure, and
        /// AutoRetrieval and ScaleAndCopy read them to find the trigger point and the discard and
        /// stale counts.
        /// </summary>
        private ToronadoDmaDriver.CaptureConfig m_CaptureConfig;

        /// <summary>
        /// Delegate to SetupNextGate. It is handed to the DMA driver when gating is software
        /// controlled.
        /// </summary>
        private GateControlDelegate m_GateControlCallback;

        /// <summary>
        /// Amplitude error from changing RBW.
        /// </summary>
        private double m_AmpErrorsRbwGain;

        /// <summary>
        /// Amplitude error from over sweep.
        /// </summary>
        private double m_AmpErrorsOverSweepComp;

        /// <summary>
        /// Set when interpolation is off and any of the first three detectors is Rosenfell. It
        /// controls FirstBucketOdd and is passed to FirstSampleIndex.
        /// </summary>
        private bool m_RosenFell_Active;
        /// <summary>
        /// Fixed offset subtracted from FeGain in every gain expression of this class.
        /// </summary>
        private double m_AmplitudeAdjustmentForT2;
        /// <summary>
        /// Overload delay from the RBW table, possibly scaled by sweep rate. LateConfigure copies
        /// it into m_OverLoadDelayFactor.
        /// </summary>
        protected int m_delay;
        /// <summary>
        /// Ascending bandwidth list matching the table keys. It is used to round an unlisted IfBw
        /// up to the next listed one.
        /// </summary>
        protected int[] m_rbws;

        /// <summary>
        /// Maps each bandwidth in m_rbws to an integer overload delay. m_RBWOverloadTableST maps
        /// the same keys to a double factor used for sweep-rate scaling.
        /// </summary>
        private System.Collections.Hashtable m_RBWOverloadTable;
        private System.Collections.Hashtable m_RBWOverloadTableST;

        /// <summary>
        /// Interleaved real and imaginary taps cached by GetFilterTaps. They are reloaded only when
        /// the file's last write time changes.
        /// </summary>
        private double[] m_FilterTaps;
        /// <summary>
        /// Last write time seen by GetFilterTaps. It starts at the default DateTime, so the first
        /// call always reads the file.
        /// </summary>
        private DateTime m_LastDateTime;

        /// <summary>
        /// Reusable raw capture buffer. AutoRetrieval grows it only when the capture needs more
        /// points than its MaxLength, and otherwise resizes it in place.
        /// </summary>
        private ArraySegmentEx<int> m_RawData;
        /// <summary>
        /// Per-channel interpolated output, reused between retrievals in the same way as m_RawData.
        /// </summary>
        private ArraySegmentEx<double> m_InterpolatedData;

        /// <summary>
        /// Chirp sweep settings. UseChirpFilter decides the receiver sample rate, decimation, latch
        /// sequence and extra trigger delay.
        /// </summary>
        private ChirpSweepConfig m_chirpConfig;

        #region Built-in Saved RBW Parameters

        /// <summary>
        /// Created anew by Init.
        /// </summary>
        private SavedRbwParameters m_savedRbwParameters;
        #endregion

        #endregion


        #region Constructor
        /// <summary>
        /// initializes object w/default members
        /// </summary>
        public SacqT2BucketGenerator()
        {
            // Every hardware reference starts null, so ValidHardware is false until Bind has
            // resolved the DMA driver, trigger and gate.
            m_T2DigitalIf = null;
            m_T2AdcSystem = null;
            m_T2Receiver = null;
            m_ToronadoTrigger = null;
            m_ToronadoGate = null;
            m_T2DmaDriver = null;
            m_T2BucketCompensator = null;
            m_OverloadDetector = null;
            m_Config = null;
            m_Result = null;
            // This offset is subtracted, so it raises the gain term. With FeGain 20, FeGain -
            // m_AmplitudeAdjustmentForT2 is 31.12 before the RBW and over-sweep corrections.
            m_AmplitudeAdjustmentForT2 = -11.12;

            // One capture config object is kept for the life of the generator. Each LateConfigure
            // calls Reset on it before filling it again.
            m_CaptureConfig = new ToronadoDmaDriver.CaptureConfig();

            // Used only by AutoRetrieval, and only when m_Config.Interpolating is set.
            m_Interpolator = new Interpolator();

            // The delegate is created once here, and LateConfigure registers the same instance
            // with the DMA driver whenever gating needs software control.
            m_GateControlCallback = new GateControlDelegate(SetupNextGate);
            // Default used until LateConfigure replaces it on every call.
            m_OverLoadDelayFactor = 300;
            // Starting value only. LateConfigure overwrites it from the table whenever it takes
            // the table branch.
            m_delay = 450;

            // Both tables use the bandwidth in Hz as an int key. The ST table values are boxed
            // doubles and are unboxed with a double cast in LateConfigure.
            m_RBWOverloadTable = new System.Collections.Hashtable();
            m_RBWOverloadTableST = new System.Collections.Hashtable();
            // Must stay in ascending order and contain exactly the table keys. LateConfigure
            // returns the first entry larger than an unlisted IfBw, and falls back to 8000000 when
            // IfBw exceeds all of them.
            m_rbws = new int[] { 430000, 470000, 510000, 560000, 620000, 680000, 750000, 820000, 910000, 1000000, 1100000, 1200000, 1300000, 1500000, 1600000, 1800000, 2000000, 2200000, 2400000, 2700000, 3000000, 4000000, 5000000, 6000000, 8000000 };

            #region Load RBW Overload Delay and correction factor lookup

            // Each bandwidth gets one Add into each table. Hashtable.Add throws ArgumentException
            // on a duplicate key, so a bandwidth can appear only once. A new key also needs an
            // entry in m_rbws, or it can only be reached by an exact IfBw match.
            m_RBWOverloadTable.Add(430000, 2190);
            m_RBWOverloadTableST.Add(430000, 54.69666667e-3);
            m_RBWOverloadTable.Add(470000, 1880);
            m_RBWOverloadTableST.Add(470000, 45.73e-3);
            m_RBWOverloadTable.Add(510000, 1670);
            m_RBWOverloadTableST.Add(510000, 38.91533333e-3);
            m_RBWOverloadTable.Add(560000, 1440);
            m_RBWOverloadTableST.Add(560000, 32.28e-3);
            m_RBWOverloadTable.Add(620000, 1250);
            m_RBWOverloadTableST.Add(620000, 26.362e-3);
            m_RBWOverloadTable.Add(680000, 1110);
            m_RBWOverloadTableST.Add(680000, 22.058e-3);
            m_RBWOverloadTable.Add(750000, 970);
            m_RBWOverloadTableST.Add(750000, 18.11266667e-3);
            m_RBWOverloadTable.Add(820000, 880);
            m_RBWOverloadTableST.Add(820000, 15.24333333e-3);
            m_RBWOverloadTable.Add(910000, 780);
            m_RBWOverloadTableST.Add(910000, 12.374e-3);
            m_RBWOverloadTable.Add(1000000, 710);
            m_RBWOverloadTableST.Add(1000000, 10.222e-3);
            m_RBWOverloadTable.Add(1100000, 660);
            m_RBWOverloadTableST.Add(1100000, 8.428666667e-3);
            m_RBWOverloadTable.Add(1200000, 610);
            m_RBWOverloadTableST.Add(1200000, 7.173333333e-3);
            m_RBWOverloadTable.Add(1300000, 570);
            m_RBWOverloadTableST.Add(1300000, 6.097333333e-3);
            m_RBWOverloadTable.Add(1500000, 520);
            m_RBWOverloadTableST.Add(1500000, 4.662666667e-3);
            m_RBWOverloadTable.Add(1600000, 510);
            m_RBWOverloadTableST.Add(1600000, 4.124666667e-3);
            m_RBWOverloadTable.Add(1800000, 480);
            m_RBWOverloadTableST.Add(1800000, 3.228e-3);
            m_RBWOverloadTable.Add(2000000, 460);
            m_RBWOverloadTableST.Add(2000000, 2.69e-3);
            m_RBWOverloadTable.Add(2200000, 450);
            m_RBWOverloadTableST.Add(2200000, 2.152e-3);
            m_RBWOverloadTable.Add(2400000, 450);
            m_RBWOverloadTableST.Add(2400000, 1.793333333e-3);
            m_RBWOverloadTable.Add(2700000, 430);
            m_RBWOverloadTableST.Add(2700000, 1.434666667e-3);
            m_RBWOverloadTable.Add(3000000, 430);
            m_RBWOverloadTableST.Add(3000000, 1.255333333e-3);
            // The four largest bandwidths share delay 420 and factor 1.076e-3, so any IfBw above
            // 3000000 gets the same overload delay.
            m_RBWOverloadTable.Add(4000000, 420);
            m_RBWOverloadTableST.Add(4000000, 1.076e-3);
            m_RBWOverloadTable.Add(5000000, 420);
            m_RBWOverloadTableST.Add(5000000, 1.076e-3);
            m_RBWOverloadTable.Add(6000000, 420);
            m_RBWOverloadTableST.Add(6000000, 1.076e-3);
            m_RBWOverloadTable.Add(8000000, 420);
            m_RBWOverloadTableST.Add(8000000, 1.076e-3);

            #endregion

        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Get whether we have all the association necessary to work.
        /// </summary>
        public override bool ValidHardware
        {
            // Only the DMA driver, trigger and gate take part. The && chain short-circuits, so
            // ValidHardware is never read on a null reference.
            get
            {
                return
                    (m_T2DmaDriver != null)
                    && (m_ToronadoTrigger != null)
                    && (m_ToronadoGate != null)
                    && (m_T2DmaDriver.ValidHardware)
                    && (m_ToronadoTrigger.ValidHardware)
                    && (m_ToronadoGate.ValidHardware);
            }
        }

        /// <summary>
        /// Get current config
        /// </summary>
        public override SacqBaseConfig CurrentConfig
        {
            get
            {
                // Null until EarlyConfigure first casts a config successfully. After that it is
                // the object the caller passed in, not a copy.
                return m_Config;
            }
        }

        /// <summary>
        /// Get current result
        /// </summary>
        public override SacqBaseResult CurrentResult
        {
            get
            {
                // Null until EarlyConfigure has cast a result; LateConfigure and retrieval write
                // straight into this object.
                return m_Result;
            }
        }

        #endregion

        #region Concrete Methods
        /// <summary>
        /// Bind to any needed hardware
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base binding runs first, then this class's devices are looked up by their
            // registered names.
            base.Bind(hwMgr);

            // Direct casts throw InvalidCastException if the named object has a different type.
            // The lookups that use `as` give null in that case instead.
            m_T2DigitalIf = (T2DigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
            m_T2AdcSystem = (T2AdcSystem)hwMgr.GetHardware("T2AdcSystem");
            m_T2Receiver = (T2Receiver)hwMgr.GetHardware("T2Receiver");
            m_ToronadoTrigger =
                (ToronadoTrigger)hwMgr.GetHardware("ToronadoTrigger");
            m_ToronadoGate = (ToronadoGate)hwMgr.GetHardware("ToronadoGate");

            m_T2DmaDriver =
                (ToronadoDmaDriver)hwMgr.GetHardware("ToronadoDmaDriver");
            m_T2BucketCompensator =
                (ToronadoBucketCompensator)hwMgr.GetHardware("T2BucketCompensator");
            m_AifSignalRoute =
                (SAAifSignalRoute)hwMgr.GetHardware("AifSignalRoute");
            m_RbwAlignment =
                (ResBwSwitchingGain)hwMgr.GetHardware("ResBwSwitchingGain");
            m_OverloadDetector =
                (ToronadoOverloadDetector)hwMgr.GetHardware("OverloadDetector");
            // EarlyConfigure calls SyncIo on this bus control, but only when it is non-null.
            m_BusCtrl = (ILBControl)hwMgr.GetHardware("ILBControl");
            m_Synth = (Synthesizer)hwMgr.GetHardware("Synthesizer");
            m_Preselector = hwMgr.GetHardware("Preselector") as Preselector;
            m_ExtSourceControl = (ExtSourceControl)hwMgr.GetHardware("ExtSourceControl");
            m_ToronadoVideoOut = (ToronadoVideoOut)hwMgr.GetHardware("ToronadoVideoOut");
            m_AdcDither = (AdcDither)hwMgr.GetHardware("AdcDither");
            m_HWCapabilitiesContainer =
                hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            m_FeldsparInputFilterTaps =
                hwMgr.GetHardware("FeldsparInputFilterTaps") as FeldsparInputFilterTaps;
            m_TrigOutRouter =
                hwMgr.GetHardware("ToronadoTriggerOutRouter") as ToronadoTriggerOutRouter;
            m_rfpreselInputControl
                    = hwMgr.GetHardware("InputControl") as RFPreselInputControl;
            m_rfPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;
            // LateConfigure and SetupReceiver dereference the chirp config without a null check,
            // so both need it bound.
            m_chirpConfig = hwMgr.GetHardware("ChirpSweepConfig") as ChirpSweepConfig;


            // Each latch field must already hold an object before Bind, because calling Bind on a
            // null field throws NullReferenceException. Most later latch writes also check Bound
            // first.
            this.ml_CaptureMemorySelect.Bind(hwMgr);
            this.ml_DifSourceSelect.Bind(hwMgr);
            this.ml_ReconSourceSelect.Bind(hwMgr);
            this.ml_AdcSelect.Bind(hwMgr);
            this.ml_DifFifoReset.Bind(hwMgr);
            this.ml_ReSyncDifDspEnable.Bind(hwMgr);
        }

        /// <summary>
        /// verify association and initialize my members
        /// </summary>
        public override void Init()
        {
            // Needs Bind to have found HWCapabilitiesContainer and AdcDither, since both are
            // dereferenced here without a null check.
            SweptDifCapabilitiesContainer container =
                m_HWCapabilitiesContainer.GetNewSweptDifCapabilityContainer();
            // Advertises swept buckets as the only acquisition type, and three filter shapes, on a
            // container named SweptT2.
            string[] supportedAcquisitionTypes = { "SweptBuckets" };
            string[] supportedFilterShapes = { "Gaussian", "Flattop", "Custom" };
            m_savedRbwParameters = new SavedRbwParameters();
            
            container.Name = "SweptT2";

            container.ADCDitherHighAvailable = m_AdcDither.HighAvailable;
            container.IFType = "NarrowBandIF";
            container.HardwareCorrectionsSupported = true;
            container.SupportedAcquisitionRequests = supportedAcquisitionTypes;
            container.SupportedFilterShapes = supportedFilterShapes;
            container.ToronadoDif = m_T2DigitalIf;
            container.ToronadoTrigger = m_ToronadoTrigger;


            // Event += adds a handler each time it runs, so calling Init again would make
            // IncrementalUpdate run once more per update event.
            if (m_T2DmaDriver != null)
            {
                m_T2DmaDriver.OnIncrementalUpdate += IncrementalUpdate;
            }
        }

        /// <summary>
        /// Configure the signal generator with the settings in the config
        /// parameter
        /// </summary>
        /// <param name="config">configuration for the sig acq subsystem</param>
        /// <param name="result">returns data back to the caller</param>
        /// <returns>true for success, false for failure</returns>
        public override bool EarlyConfigure(SacqBaseConfig config,
            SacqBaseResult result)
        {
            // The return value reflects only the casts. The trigger shutdown and bus sync below
            // always run.
            bool retval = true;
            try
            {
                // If the config cast fails, m_Config keeps its previous object. If only the result
                // cast fails, m_Config already points at the new config but m_Result keeps its old
                // one.
                m_Config = (SacqBucketConfig)config;
                m_Result = (SacqBucketResult)result;
                // Don't leave this being changed by other algorithm
                m_Config.UserTriggerDelay = m_Config.TriggerDelaySec;
            }
            catch (InvalidCastException)
            {
                // The InvalidCastException is swallowed, and false is returned after the hardware
                // cleanup below.
                retval = false;
            }

            // Protect us from someone taking config generators in and out of
            // use (like in SAMM alignments)
            if (m_ToronadoTrigger != null)
            {
                // Uses TriggerConfig from whatever m_Config now holds to stop a trigger left over
                // from an earlier configuration. SyncIo on the bus control is called afterwards.
                m_ToronadoTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            if (m_BusCtrl != null)
            {
                m_BusCtrl.SyncIo();
            }

            return retval;
        }

        /// <summary>
        /// physics late configuration portion
        /// </summary>
        /// <param name="abortHandler">for aborting functions</param>
        /// <returns>true for success</returns>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            // Stays true unless a step returns false early. The trailing return always gives true.
            bool retval = true;
            // Cleared later for the Continuous gate method, so SetupCapture can keep the existing
            // buffer.
            bool b_NewCaptureBuffer = true;

            // The same condition is checked again near the end, where DacOutputHold is returned to
            // 0. The hold therefore covers exactly the IF and video reconfiguration in between.
            if (m_Config.AnalogOutZeroSpanState ==
                AnalogOutZeroSpanState.Default &&
                m_Config.AnalogOutType != AnalogOutType.ScreenImage)
            {
                m_T2DigitalIf.DacOutputHold = 1; //clear video -> start writing digital words
            }

            // make sure all the hardware devices actually exist
            if ((m_ToronadoTrigger == null) || (m_ToronadoGate == null)
                || (m_T2DigitalIf == null) || (m_T2DmaDriver == null))
            {
                // Returning here leaves DacOutputHold at the value set just above.
                return false;
            }

            // Must run before SetupReceiver and everything else that reads UseChirpFilter,
            // DecCoarse, DecFine or the over-sweep figure from the chirp config.
            m_chirpConfig.Configure(m_Config, m_AifSignalRoute);

            // Vars that are first set when we know the IF attenuator.
            if (!SetupReceiver(0))
            {
                // Filter type 0 loads the custom input filter taps from m_FeldsparInputFilterTaps
                // into the receiver's second channel.
                return false;
            }

            // both of these occur due to digital filtering slope.  This remains
            // true no matter what sweep type or swept formatting we are in.
            m_AmpErrorsRbwGain = 0.0;                                           //< Errors derived from RBW gain change
            // Both corrections are reset on every call, so a previous sweep's values never carry
            // over. Because m_AmpErrorsRbwGain is cleared here, PreAlign's value only lasts if
            // PreAlign runs after this method.
            m_AmpErrorsOverSweepComp = 0.0;                                     //< Errors derived from Over Sweep Compensation

            // if we are NOT in FFT and the sweep rate is non-zero
            if ((m_Config.IfBwType == IfBwTypes.Analog) && (m_Config.SweepRate > 0.0))
            {
                // Over-sweep compensation is used only for analog IF bandwidth with a positive
                // sweep rate and Normal, Positive or Rosenfell detection. In every other case it
                // stays 0.
                if ((m_Config.DetectionMode == DetectorMode.Normal) ||
                    (m_Config.DetectionMode == DetectorMode.Positive) ||
                     (m_Config.DetectionMode == DetectorMode.Rosenfell))
                {
                    // When using hardware dependent compensation factor
                    if (m_chirpConfig.UseChirpFilter)
                    {
                        // The chirp path takes the compensation directly from the chirp config and
                        // does not apply the 2.5 cap below.
                        m_AmpErrorsOverSweepComp = m_chirpConfig.OverSweepCompensation_dB;
                    }
                    else //use rbw dependent compensation factor
                    {
                        // Example with a comp factor of 1, IfBw 1e6, SweepRate 1e12 and
                        // VideoBandwidth 1e6: alpha 0.4413, lorentzian 1.1947, log term
                        // 5*log10(1.1947)=0.386, normalized_rate2 1, amp_distortion
                        // 0.304/1.1947=0.254, total about 0.64.
                        double compFactor =
                            m_T2DigitalIf.PreviewSweepCompFactor(m_Config.IfBw, m_Config.IfBwType);
                        double EffIFBW = compFactor * m_Config.IfBw;
                        double alpha = (0.4413 * m_Config.SweepRate) / (EffIFBW * EffIFBW);
                        double normalized_rate2 = (m_Config.SweepRate) / (m_Config.IfBw * m_Config.VideoBandwidth);
                        double lorentzian = 1 + (alpha * alpha);
                        double lorentzian_squared = (normalized_rate2 * normalized_rate2);
                        // For Log Mag:
                        double amp_distortion_logmag = 5.0 * Math.Log10(lorentzian);
                        // For Log/Volts Amp distortion at the top of the display:
                        double amp_distortion = (0.304 * lorentzian_squared) / lorentzian;
                        m_AmpErrorsOverSweepComp = amp_distortion_logmag + amp_distortion;

                        // Caps the correction at 2.5. Very high sweep rates, where alpha grows
                        // with SweepRate over IfBw squared, therefore stop adding compensation
                        // beyond this point.
                        if (m_AmpErrorsOverSweepComp > 2.5)
                        {
                            m_AmpErrorsOverSweepComp = 2.5;
                        }
                    }
                }
            }

            // Only the first three detector slots are checked, and each check is guarded by
            // NumDetectors. With NumDetectors 2, a Rosenfell in slot 2 is ignored.
            if (!m_Config.Interpolating
                && (((m_Config.NumDetectors >= 1) && (m_Config.DetectionModes[0] == DetectorMode.Rosenfell))
                || ((m_Config.NumDetectors >= 2) && (m_Config.DetectionModes[1] == DetectorMode.Rosenfell))
                || ((m_Config.NumDetectors >= 3) && (m_Config.DetectionModes[2] == DetectorMode.Rosenfell))))
            {
                m_RosenFell_Active = true;
            }
            else
            {
                m_RosenFell_Active = false;
            }

            // Prefilter compensation is applied only when an AIF route was bound and the config
            // asks for it, using that route's prefilter bandwidth and prefilter.
            if (m_AifSignalRoute != null && m_Config.UsePrefilterCompensation)
            {
                m_T2DigitalIf.SetPrefilterCompensation(m_Config.IfBw,
                    m_Config.IfBwType, m_AifSignalRoute.PrefilterBandWidthInHz,
                    m_AifSignalRoute.Prefilter);
            }

            m_T2DigitalIf.VideoDecimation = (uint)m_Config.VideoDecimation;

            // Full IF bandwidth, chirp-clear and decimation setup happens only on the first
            // acquisition. Later continuous segments keep that filter state and only clear the
            // chirp-clear force flag.
            if (m_Config.IsFirstAcquisition == true)
            {
                #region Configure IF filtering and DEM resources for non-streamed case

                // Forces the chirp filter clear when chirp filtering is off, so no chirp
                // coefficients stay active in ordinary swept mode.
                m_T2DigitalIf.ForceClearChirpFilter  = !m_chirpConfig.UseChirpFilter;

                // SetIfBandwidth returns the bandwidth the hardware actually achieved, and that
                // value is what the caller sees as ActualIFBW.
                m_Result.ActualIFBW =
                    m_T2DigitalIf.SetIfBandwidth(m_Config.IfBw,
                                                 m_Config.IfBwType,
                                                 m_Config.SacqReqType);
                m_Result.ActualIFType = IFTypes.Narrowband;

                if (m_chirpConfig.UseChirpFilter)
                {
                    m_T2DigitalIf.SetDecimation(m_chirpConfig.DecCoarse, m_chirpConfig.DecFine);
                }

                #endregion
            }
            else
            {
                m_T2DigitalIf.ForceClearChirpFilter = false;
            }

            m_T2DigitalIf.MixMod = 0;

            m_T2DigitalIf.SetEMIBand(m_Config.emiBand);

            if (m_Config.IsFirstAcquisition == true)
            {
                // Set for the three analog output types that carry a trigger pulse. SetupTrigger
                // drives the video output for the same three types.
                bool e_TriggerDacAssert = false;
                if (m_Config.AnalogOutType == AnalogOutType.ScaledLogMagWithTriggerPulse ||
                    m_Config.AnalogOutType == AnalogOutType.ScaledVoltsWithTriggerPulse ||
                    m_Config.AnalogOutType == AnalogOutType.LogMagWithTriggerPulse)
                {
                    e_TriggerDacAssert = true;
                }
                m_T2DigitalIf.SetVideoProcessing(m_Config.VideoBandwidths,
                                                 m_Config.DetectionModes,
                                                 m_Config.AverageTypes,
                                                 m_Config.NumDetectors,
                                                 m_Config.Interpolating,
                                                 e_TriggerDacAssert);
            }
            else
            {
                // Later continuous segments only refresh VBW settling and keep the detectors'
                // existing setup.
                m_T2DigitalIf.SetVBWSettling();
            }
            // The chirp latch sequence runs only if both latches exist and are bound; without them
            // the DSP resync and FIFO reset are skipped.
            if (m_chirpConfig.UseChirpFilter
                && ml_ReSyncDifDspEnable != null 
                && ml_ReSyncDifDspEnable.Bound
                && ml_DifFifoReset != null
                && ml_DifFifoReset.Bound)
            {
                // Runs for every single-shot capture, but only for the first segment of a
                // continuous capture, so FIFO state survives between continuous segments.
                if (m_Config.ContinuousCapture == false || m_Config.IsFirstAcquisition == true)
                {
                    if (m_Config.AnalogOutZeroSpanState == AnalogOutZeroSpanState.Default) //zero span digital ouput
                    {
                        //disable to clear internal state machine
                        ml_ReSyncDifDspEnable.Set(0);
                        // Setting 1 then 0 pulses the FIFO reset. The resync enable is left at 0
                        // in the Default zero-span state and at 1 otherwise.
                        ml_DifFifoReset.Set(1);
                        ml_DifFifoReset.Set(0);
                    }
                    else
                    {
                        ml_ReSyncDifDspEnable.Set(1);
                        ml_DifFifoReset.Set(1);
                        ml_DifFifoReset.Set(0);
                    }
                }
            }
            // Same condition as the FIFO reset above: the interpolator is cleared at the start of
            // a capture but not between continuous segments.
            if (!m_Config.ContinuousCapture || m_Config.IsFirstAcquisition == true)
            {
                // work through the interpolator
                m_T2DigitalIf.ClearInterpolator();
            }
            
            // Selects the detector input: 1 while chirp filtering is on, 0 otherwise.
            m_T2DigitalIf.DetSource = (uint)((m_chirpConfig.UseChirpFilter) ? 1 : 0);  //0 for general bucket data, 1 for dif write output             

            if (m_Config.AnalogOutZeroSpanState == AnalogOutZeroSpanState.Default
                && m_Config.AnalogOutType != AnalogOutType.ScreenImage)
            {
                // Releases the hold set at the start of the method under the same condition.
                m_T2DigitalIf.DacOutputHold = 0;
            }

            // Hardware Info
            ToronadoTrigger.TimingConfig timingConfig
                = new ToronadoTrigger.TimingConfig();
            // A new timing config is built on every call, while m_CaptureConfig is reused and
            // reset.
            timingConfig.Reset();

            m_CaptureConfig.Reset();
            // The capture config mirrors the continuous and first-acquisition flags, channel count
            // and update interval from the config before the buffer is set up.
            m_CaptureConfig.ContinuousCapture = m_Config.ContinuousCapture;
            m_CaptureConfig.IsFirstAcquisition = m_Config.IsFirstAcquisition;
            m_CaptureConfig.Channels = (uint)(m_T2DigitalIf.ChannelsUsed);
            m_CaptureConfig.AcqType =
                ToronadoDmaDriver.AcqSource.BktAcq;
            m_CaptureConfig.UpdateInterval = m_Config.UpdateInterval;
            m_CaptureConfig.SoftwareGateCtrl =
                m_Config.GateConfig.SoftwareGateControl;
            m_CaptureConfig.TGState = m_Config.GateConfig.TGState;
            m_CaptureConfig.TGTriggerType =
                m_Config.GateConfig.TGTriggerType;
            m_CaptureConfig.RFPreselStepMode = m_Config.GateConfig.RFPreselStepMode;

            // Setup software control
            if (m_CaptureConfig.SoftwareGateCtrl
                || ((m_Config.GateConfig.TGState
                || m_Config.GateConfig.RFPreselStepMode)
                && (m_Config.GateConfig.TGTriggerType == SourceTriggerSource.None)))
            {
                // The callback is registered for software gate control, or when TG state or RF
                // preselector step mode is on without a source trigger. SetupNextGate repeats this
                // test before acting.
                m_T2DmaDriver.SetGateControlMethod(m_GateControlCallback);
            }

            m_CaptureConfig.BucketLength = m_Config.BucketLengthCount;
            // Auto-discarded buckets are passed to the driver separately from DiscardedCount,
            // which is set in the pre-trigger and post-trigger branches below.
            m_CaptureConfig.AutoDiscardedCount = (uint)m_Config.AutoDiscardBuckets;

            // config trigger hardware
            m_Config.TriggerConfig.VbwActive = true;
            m_Config.TriggerConfig.ContinuousCapture = m_Config.ContinuousCapture;
            m_Config.TriggerConfig.IsFirstAcquisition = m_Config.IsFirstAcquisition;

            // When a variable first bucket length is in use, the trigger also gets the regular
            // bucket length.
            if(m_Config.VariableFirstBucketLengthCount > 0)
            { 
                m_Config.TriggerConfig.BucketLength = m_Config.BucketLengthCount;
            }

            // Starts as the negated swept trigger latency. The zero-span and chirp delays are then
            // added, and the total is added to TriggerDelaySec.
            double latency =
                -m_ToronadoTrigger.GetSweptTriggerLatency(m_Config.TriggerConfig.TriggerType,
                    m_Config.TriggerConfig.FrameSyncMode);
            // For zero span with a non-free-run trigger, the implicit digital IF delay is always
            // added, and the IF bandwidth delay is added only if CompensateZeroSpanTriggerDelay is
            // set.
            if (m_Config.SweepRate == 0.0 &&
                (m_Config.TriggerConfig.TriggerType != TriggerSource.FreeRun) &&
                (m_Config.TriggerConfig.TriggerType != TriggerSource.VidFreeRun))
            {
                double zsImplicitDelay = m_T2DigitalIf.GetSweptFeldsparDelay();
                latency += zsImplicitDelay;

                if (m_Config.CompensateZeroSpanTriggerDelay)
                {
                    double zsIfBwDelay = m_T2DigitalIf.PreviewIfBwDelayInSec(
                        m_Config.IfBw,
                        m_Config.IfBwType,
                        SacqCaptureSELECT.sacqBUCKETcapture);
                    latency += zsIfBwDelay;
                }
            }
            // The chirp filter's trigger delay is added for any triggered mode, swept or zero
            // span, but never for FreeRun or VidFreeRun.
            if ((m_chirpConfig.UseChirpFilter) && (m_Config.TriggerConfig.TriggerType != TriggerSource.FreeRun)
                && (m_Config.TriggerConfig.TriggerType != TriggerSource.VidFreeRun))
            {
                double chirpTriggerDelay = m_T2DigitalIf.PreviewTriggerDelayDueToChirpInSec(
                                                            m_Config.IfBw,
                                                            m_Config.IfBwType,
                                                            SacqCaptureSELECT.sacqBUCKETcapture,
                                                            m_Config.SweepRate);
                latency += chirpTriggerDelay;
            }

            // TriggerDelaySec is changed in place. The value the caller set survives only in
            // UserTriggerDelay, which EarlyConfigure copied, so each LateConfigure expects a
            // TriggerDelaySec that has not already been adjusted.
            m_Config.TriggerDelaySec += latency;

            // Trigger and gate data follow the detector: LogMag when any average detector channel
            // is in use, and video data otherwise.
            if (m_T2DigitalIf.AverageDetectorInUse != 0)
            {
                m_Config.TriggerConfig.TrigData
                    = SacqTriggerConfig.TrigDataType.LogMag;
                m_Config.GateConfig.TrigData
                    = SacqTriggerConfig.TrigDataType.LogMag;
            }
            else
            {
                m_Config.TriggerConfig.TrigData
                    = SacqTriggerConfig.TrigDataType.Video;
                m_Config.GateConfig.TrigData
                    = SacqTriggerConfig.TrigDataType.Video;
            }

            // Converts the latency to sample clocks and rounds by adding 0.5 before truncating, so
            // a latency of 123.6 samples becomes 124.
            int triggerDelaySamples
                = (int)(latency * ToronadoDigitalIf.SampleClockRate + 0.5);

            // Extends the hardware sweep by the latency samples so the sweep still covers the full
            // span after the shift.
            timingConfig.SweepLength = m_Config.SweepLength + (ulong)triggerDelaySamples;
            timingConfig.BucketLength = m_Config.BucketLengthCount;
            timingConfig.CompLagDelay = (uint)m_Config.CompLagDelay;
            timingConfig.CompLeadDelay = (uint)m_Config.CompLeadDelay;
            timingConfig.PostSweepCapture = (uint)m_Config.PostSweepCapture;
            timingConfig.VariableFirstBucketLength = m_Config.VariableFirstBucketLengthCount;

            // FirstBucketOdd is set only when a Rosenfell detector is active and the config asks
            // for an odd first bucket.
            if (m_RosenFell_Active && m_Config.FirstBucketOdd)
            {
                timingConfig.FirstBucketOdd = 1;
            }
            if (m_chirpConfig.UseChirpFilter && (m_Config.SweepRate != 0.0))
            {
                // In a chirp sweep, the IF minimum delay is removed from the lag compensation. The
                // subtraction happens only if CompLagDelay is larger, so the unsigned value cannot
                // wrap.
                uint IfDelay  = (uint)(m_T2DigitalIf.PreviewMinDelayIF(m_Config.IfBw));
                if (timingConfig.CompLagDelay > IfDelay)
                {
                    timingConfig.CompLagDelay -= IfDelay;
                }
            }
            m_CaptureConfig.SweepLength = timingConfig.SweepLength;
            // When interpolating, buckets are counted from the sweep instead of acquisition
            // points. For example, SweepLength 10010 with BucketLength 100 gives (10010-10)/100 =
            // 100.
            if (m_Config.Interpolating)
            {
                m_CaptureConfig.PostTriggerCount
                    = (uint)((timingConfig.SweepLength - 10) / timingConfig.BucketLength);
            }
            else
            {
                m_CaptureConfig.PostTriggerCount
                    = (uint)m_Config.AcquisitionPoints;
            }

            // Cleared first, so the result holds this run's sub-bucket or sub-sample leftover and
            // not a stale value.
            m_Result.TriggerDelayRemainderInSecs = 0;
            // Negative delay: for -2530 samples with BucketLength 100, PreTriggerCount is
            // (int)(25.3+0.5)=25, PostTriggerCount 401 becomes 376 and then 377, PreTriggerDelay
            // is 2530, and the remainder is -30 samples' worth of seconds.
            if (m_Config.TriggerDelaySec < 0)
            {
                // not interpolating, so get the array
                m_CaptureConfig.PreTriggerCount =
                    (uint)(-(m_Config.TriggerDelaySec)
                        * ToronadoDigitalIf.SampleClockRate
                        / timingConfig.BucketLength + 0.5);

                // Clamps at zero so the unsigned subtraction never wraps when the pre-trigger
                // buckets cover the whole acquisition.
                if (m_CaptureConfig.PostTriggerCount > m_CaptureConfig.PreTriggerCount)
                {
                    m_CaptureConfig.PostTriggerCount -= m_CaptureConfig.PreTriggerCount;
                }
                else
                {
                    m_CaptureConfig.PostTriggerCount = 0;
                }
                // The Bucket LengthCount -1 is not recoverable with PrettyWell,
                //  So we should not adjust Bucket Length
                m_CaptureConfig.PostTriggerCount += 1;
                // Rounds up, so the pre-trigger delay never comes out shorter than the requested
                // negative delay.
                timingConfig.PreTriggerDelay = (uint)Math.Ceiling(-(m_Config.TriggerDelaySec *
                    ToronadoDigitalIf.SampleClockRate));
                // The seconds not covered by whole pre-trigger buckets. The result is zero when
                // the delay is an exact multiple of the bucket length.
                m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec +
                    m_CaptureConfig.PreTriggerCount * timingConfig.BucketLength /
                    ToronadoDigitalIf.SampleClockRate;
                m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
            }
            else
            {
                // Positive delay is truncated to whole samples, and the fraction of a sample left
                // over goes to TriggerDelayRemainderInSecs.
                timingConfig.PostTriggerDelay = (uint)(m_Config.TriggerDelaySec *
                    ToronadoDigitalIf.SampleClockRate);
                m_Result.TriggerDelayRemainderInSecs =
                    m_Config.TriggerDelaySec - timingConfig.PostTriggerDelay /
                    ToronadoDigitalIf.SampleClockRate;
                m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
            }
            // With the Continuous gate method the DMA driver keeps its current buffer instead of
            // allocating a new one.
            if (GateMethod.Continuous == m_Config.GateConfig.GateMethod)
            {
                b_NewCaptureBuffer = false;
            }
            // The timing setup has to succeed before the capture is set up, and both have to
            // succeed before the trigger and gate setup below.
            if (!m_ToronadoTrigger.SetupTiming(timingConfig))
            {
                return false;
            }
            if (!m_T2DmaDriver.SetupCapture(m_CaptureConfig, b_NewCaptureBuffer))
            {
                return false;
            }

            m_Config.GateConfig.ContinuousCapture = m_Config.ContinuousCapture;
            // Converts each gate duration to rounded sample counts. Nothing is written when
            // GateDurationsSec is null or empty, so GateDurationsCount keeps its earlier value in
            // those cases.
            if ((null != m_Config.GateConfig.GateDurationsSec) 
                && (m_Config.GateConfig.GateDurationsSec.Length > 0))
            {
                m_Config.GateConfig.GateDurationsCount
                    = new uint[m_Config.GateConfig.GateDurationsSec.Length];
                for (int i = 0;
                    i < m_Config.GateConfig.GateDurationsSec.Length;
                    i++)
                {
                    uint gateDurationCount = (uint)Math.Round(
                        m_Config.GateConfig.GateDurationsSec[i] *
                            ToronadoDigitalIf.SampleClockRate);
                    // With a negative trigger delay, only the first gate is shortened by the
                    // pre-trigger samples. For example, 5000 samples with a delay of -2530 samples
                    // becomes 2470.
                    if ((0 == i) && (m_Config.TriggerDelaySec < 0))
                    {
                        gateDurationCount += (uint)Math.Round(
                            m_Config.TriggerDelaySec *
                            ToronadoDigitalIf.SampleClockRate);
                    }
                    m_Config.GateConfig.GateDurationsCount[i]
                        = gateDurationCount;
                }
            }
            m_Config.GateConfig.AvgDetectorChannels
                = m_T2DigitalIf.AverageDetectorInUse;
            // On the first acquisition, QPeak detection clears and reloads the quasi-peak detector
            // setup for the configured detector count.
            if ((m_Config.DetectionMode == DetectorMode.QPeak) && m_Config.IsFirstAcquisition)
            {
                m_T2DigitalIf.ClearAndSetQPD(m_Config.NumDetectors, m_chirpConfig.UseChirpFilter);
            }
            // SetupGate runs only if SetupTrigger succeeded, because of short-circuit evaluation.
            if (!m_ToronadoTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler)
                || !m_ToronadoGate.SetupGate(m_Config.GateConfig))
            {
                return false;
            }

            // Set the delay for the OverLoad Detector
            if (m_Config.IfBw <= 390000 || m_Config.SweepRate == 0)
            {
                // Narrow bandwidths and zero span use the fixed delay of 300 instead of the table.
                m_OverLoadDelayFactor = 300;
            }
            else
            {
                // Convert.ToInt32 rounds IfBw to the nearest integer, so only an exact table
                // bandwidth hits the key directly.
                int bw = Convert.ToInt32(m_Config.IfBw);

                // Unlisted bandwidths round up to the next entry in m_rbws. For example, 1050000
                // maps to 1100000 (delay 660), 400000 maps to 430000, and anything above 8000000
                // uses 8000000.
                if (!m_RBWOverloadTable.ContainsKey(bw))
                {
                    bool found = false;

                    for (int i = 0; i < m_rbws.Length; i++)
                        if (m_rbws[i] > bw)
                        {
                            bw = m_rbws[i];
                            found = true;
                            break;
                        }
                    if (!found)
                        bw = 8000000;
                }

                m_delay = (int)m_RBWOverloadTable[bw];
                double f_factor = (double)m_RBWOverloadTableST[bw];

                // Example with IfBw 1000000: factor 10.222e-3 gives sec of about 9.783e10. With
                // SweepRate 1e11, m_factor is 0.978, which is below 10, so the delay becomes
                // (int)(710*0.978)=694.
                double sec = 1e9 / f_factor;
                double m_factor = sec / m_Config.SweepRate;
                if (m_factor < 10)
                    m_delay = (int)(m_delay * m_factor);

                // Slow sweeps, where m_factor is 10 or more, keep the unscaled table delay.
                m_OverLoadDelayFactor = (int)m_delay;
            }
            // Propogation delay in seconds = (Filter delay + #of rx channels * Packetsize)/sampleRate
            double propogationDelayInSecs
                                  = (double)(m_OverLoadDelayFactor + m_T2Receiver.ReceiverApi.ReceiverApi.EstimateTransitDelay(1)) 
                                  / ((Agilent.CommonBaseband.HWControl.ReceiverSettings)m_T2Receiver.ReceiverApi.ReceiverApi).Channels[1].SampleRate;
            // Receiver-domain delay plus transit estimate, divided by the second receiver
            // channel's sample rate to get seconds, then converted to sample clocks and truncated.
            int MaskDelay = (int)(propogationDelayInSecs * ToronadoDigitalIf.SampleClockRate);

            // Below 30 kHz IF bandwidth the propagation part of the mask is dropped completely.
            if (m_Config.IfBw < 30000)
                MaskDelay = 0;

            // Masks overload reporting during discarded buckets, lead compensation and
            // propagation. For example, 100-sample buckets times 4 discards plus 50 lead plus 120
            // mask gives 570.
            m_OverloadDetector.OverloadMaskDelay
                = (int)((uint)m_Config.BucketLengthCount * m_Config.DiscardBuckets +
                m_Config.CompLeadDelay + MaskDelay);

            // Re-masks for the buckets discarded at the end of the sweep. For example, 100-sample
            // buckets times 3 gives 300.
            m_OverloadDetector.OverloadRemaskDelay =
                (ulong)(m_Config.BucketLengthCount                              //< Bucket Length
                         * m_Config.DiscardBucketsAtEndOfSweepCount);           //< * Discarded buckets at end of sweep
            return retval;
        }

        /// <summary>
        /// Configure operating mode for analog demod
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override bool LateConfigureForAnalogDemod(AbortHandler abortHandler)
        {
            // Counterpart of LateConfigure for analog demodulation. It uses the Gaussian receiver
            // input filter, streamed video processing on channel 1, and no DAC hold, overload
            // delay or gate count setup.
            bool retval = true;
            bool b_NewCaptureBuffer = true;

            // make sure all the hardware devices actually exist
            if ((m_ToronadoTrigger == null) || (m_ToronadoGate == null) ||
                (m_T2DigitalIf == null) || (m_T2DmaDriver == null))
            {
                return false;
            }

            // Filter type 1 selects a Gaussian input filter with bandwidth 0.4 and zero delay.
            if (!SetupReceiver(1))
            {
                return false;
            }

            // both of these occur due to digital filtering slope.  This remains
            // true no matter what sweep type or swept formatting we are in.
            m_AmpErrorsRbwGain = 0.0;                                           //< Errors derived from RBW gain change
            m_AmpErrorsOverSweepComp = 0.0;                                     //< Errors derived from Over Sweep Compensation

            // if we are NOT in FFT and the sweep rate is non-zero
            if ((m_Config.IfBwType == IfBwTypes.Analog) && (m_Config.SweepRate > 0.0))
            {
                // Unlike LateConfigure, there is no chirp branch here. The RBW-based formula and
                // its 2.5 cap always apply.
                if ((m_Config.DetectionMode == DetectorMode.Normal) ||
                    (m_Config.DetectionMode == DetectorMode.Positive) ||
                     (m_Config.DetectionMode == DetectorMode.Rosenfell))
                {
                    double compFactor =
                        m_T2DigitalIf.PreviewSweepCompFactor(m_Config.IfBw, m_Config.IfBwType);
                    double EffIFBW = compFactor * m_Config.IfBw;
                    double alpha = (0.4413 * m_Config.SweepRate) / (EffIFBW * EffIFBW);
                    double normalized_rate2 = (m_Config.SweepRate) / (m_Config.IfBw * m_Config.VideoBandwidth);
                    double lorentzian = 1 + (alpha * alpha);
                    double lorentzian_squared = (normalized_rate2 * normalized_rate2);
                    // For Log Mag:
                    double amp_distortion_logmag = 5.0 * Math.Log10(lorentzian);
                    // For Log/Volts Amp distortion at the top of the display:
                    double amp_distortion = (0.304 * lorentzian_squared) / lorentzian;
                    m_AmpErrorsOverSweepComp = amp_distortion_logmag + amp_distortion;

                    if (m_AmpErrorsOverSweepComp > 2.5)
                    {
                        m_AmpErrorsOverSweepComp = 2.5;
                    }
                }
            }

            if (m_AifSignalRoute != null && m_Config.UsePrefilterCompensation)
            {
                m_T2DigitalIf.SetPrefilterCompensation(m_Config.IfBw,
                    m_Config.IfBwType, m_AifSignalRoute.PrefilterBandWidthInHz,
                    m_AifSignalRoute.Prefilter);
            }

            m_T2DigitalIf.VideoDecimation = (uint)m_Config.VideoDecimation;

            // Same Rosenfell rule as LateConfigure: interpolation must be off and one of the first
            // three detector slots must be Rosenfell.
            if (!m_Config.Interpolating
                && (((m_Config.NumDetectors >= 1) && (m_Config.DetectionModes[0] == DetectorMode.Rosenfell))
                || ((m_Config.NumDetectors >= 2) && (m_Config.DetectionModes[1] == DetectorMode.Rosenfell))
                || ((m_Config.NumDetectors >= 3) && (m_Config.DetectionModes[2] == DetectorMode.Rosenfell))))
            {
                m_RosenFell_Active = true;
            }
            else
            {
                m_RosenFell_Active = false;
            }

            // The IF bandwidth is set on every call regardless of IsFirstAcquisition, and this
            // overload takes an extra false argument.
            m_Result.ActualIFBW = m_T2DigitalIf.SetIfBandwidth(m_Config.IfBw,
                                                              m_Config.IfBwType,
                                                              m_Config.SacqReqType, false);
            m_Result.ActualIFType = IFTypes.Narrowband;

            m_T2DigitalIf.MixMod = 0;

            // Video processing goes through the channel-1 stream variant and takes no
            // trigger-pulse DAC flag.
            m_T2DigitalIf.SetVideoProcessingStreamCh1(m_Config.VideoBandwidths,
                                                 m_Config.DetectionModes,
                                                 m_Config.AverageTypes,
                                                 m_Config.NumDetectors,
                                                 m_Config.Interpolating);

            // Hardware Info
            m_Config.TriggerConfig.VbwActive = true;
            ToronadoTrigger.TimingConfig timingConfig
                = new ToronadoTrigger.TimingConfig();
            timingConfig.Reset();

            // After Reset, this path does not copy ContinuousCapture or IsFirstAcquisition into
            // the capture config.
            m_CaptureConfig.Reset();
            if (m_Config.VariableFirstBucketLengthCount > 0)
            {
                m_Config.TriggerConfig.BucketLength = m_Config.BucketLengthCount;
            }
            m_CaptureConfig.Channels = (uint)(m_T2DigitalIf.ChannelsUsed);
            m_CaptureConfig.AcqType =
                ToronadoDmaDriver.AcqSource.BktAcq;
            m_CaptureConfig.UpdateInterval = m_Config.UpdateInterval;
            m_CaptureConfig.SoftwareGateCtrl =
                m_Config.GateConfig.SoftwareGateControl;
            m_CaptureConfig.TGState = m_Config.GateConfig.TGState;
            m_CaptureConfig.TGTriggerType =
                m_Config.GateConfig.TGTriggerType;
            m_CaptureConfig.RFPreselStepMode = m_Config.GateConfig.RFPreselStepMode;

            // Setup software control
            if (m_CaptureConfig.SoftwareGateCtrl
                || ((m_Config.GateConfig.TGState
                || m_Config.GateConfig.RFPreselStepMode)
                && (m_Config.GateConfig.TGTriggerType == SourceTriggerSource.None)))
            {
                // Same software-gate registration rule as LateConfigure.
                m_T2DmaDriver.SetGateControlMethod(m_GateControlCallback);
            }

            m_CaptureConfig.BucketLength = m_Config.BucketLengthCount;
            m_CaptureConfig.AutoDiscardedCount = (uint)m_Config.AutoDiscardBuckets;

            // config trigger hardware
            double latency =
                -m_ToronadoTrigger.GetSweptTriggerLatency(m_Config.TriggerConfig.TriggerType,
                    m_Config.TriggerConfig.FrameSyncMode);
            // Zero-span and chirp latency are handled the same way as in LateConfigure, and the
            // total is again added to TriggerDelaySec in place.
            if (m_Config.SweepRate == 0.0 &&
                (m_Config.TriggerConfig.TriggerType != TriggerSource.FreeRun) &&
                (m_Config.TriggerConfig.TriggerType != TriggerSource.VidFreeRun))
            {
                double zsImplicitDelay = m_T2DigitalIf.GetSweptFeldsparDelay();
                latency += zsImplicitDelay;

                if (m_Config.CompensateZeroSpanTriggerDelay)
                {
                    double zsIfBwDelay = m_T2DigitalIf.PreviewIfBwDelayInSec(
                        m_Config.IfBw,
                        m_Config.IfBwType,
                        SacqCaptureSELECT.sacqBUCKETcapture);
                    latency += zsIfBwDelay;
                }
            }
            if ((m_chirpConfig.UseChirpFilter) && (m_Config.TriggerConfig.TriggerType != TriggerSource.FreeRun)
                && (m_Config.TriggerConfig.TriggerType != TriggerSource.VidFreeRun))
            {
                double chirpTriggerDelay = m_T2DigitalIf.PreviewTriggerDelayDueToChirpInSec(
                                                            m_Config.IfBw,
                                                            m_Config.IfBwType,
                                                            SacqCaptureSELECT.sacqBUCKETcapture,
                                                            m_Config.SweepRate);
                latency += chirpTriggerDelay;
            }

            m_Config.TriggerDelaySec += latency;

            int triggerDelaySamples
                = (int)(latency * ToronadoDigitalIf.SampleClockRate + 0.5);
            // Unlike LateConfigure, the capture sweep length is copied right away, and chirp
            // lag-delay trimming is not applied.
            timingConfig.SweepLength = m_Config.SweepLength + (ulong)triggerDelaySamples;
            m_CaptureConfig.SweepLength = timingConfig.SweepLength;
            timingConfig.BucketLength = m_Config.BucketLengthCount;
            timingConfig.CompLagDelay = (uint)m_Config.CompLagDelay;
            timingConfig.CompLeadDelay = (uint)m_Config.CompLeadDelay;
            timingConfig.PostSweepCapture = (uint)m_Config.PostSweepCapture;
            timingConfig.VariableFirstBucketLength = m_Config.VariableFirstBucketLengthCount;
            // Post-trigger count, the pre-trigger split and the remainder follow the same rules
            // and arithmetic as LateConfigure.
            if (m_Config.Interpolating)
            {
                m_CaptureConfig.PostTriggerCount
                    = (uint)((timingConfig.SweepLength - 10) / timingConfig.BucketLength);
            }
            else
            {
                m_CaptureConfig.PostTriggerCount
                    = (uint)m_Config.AcquisitionPoints;
            }

            m_Result.TriggerDelayRemainderInSecs = 0;
            if (m_Config.TriggerDelaySec < 0)
            {
                // not interpolating, so get the array
                m_CaptureConfig.PreTriggerCount =
                    (uint)(-(m_Config.TriggerDelaySec)
                        * ToronadoDigitalIf.SampleClockRate
                        / timingConfig.BucketLength + 0.5);

                if (m_CaptureConfig.PostTriggerCount > m_CaptureConfig.PreTriggerCount)
                {
                    m_CaptureConfig.PostTriggerCount -= m_CaptureConfig.PreTriggerCount;
                }
                else
                {
                    m_CaptureConfig.PostTriggerCount = 0;
                }
                // The Bucket LengthCount -1 is not recoverable with PrettyWell,
                //  So we should not adjust Bucket Length
                m_CaptureConfig.PostTriggerCount += 1;
                timingConfig.PreTriggerDelay = (uint)Math.Ceiling(-(m_Config.TriggerDelaySec *
                    ToronadoDigitalIf.SampleClockRate));
                m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec +
                    m_CaptureConfig.PreTriggerCount * timingConfig.BucketLength /
                    ToronadoDigitalIf.SampleClockRate;
                m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
            }
            else
            {
                timingConfig.PostTriggerDelay = (uint)(m_Config.TriggerDelaySec *
                    ToronadoDigitalIf.SampleClockRate);
                m_Result.TriggerDelayRemainderInSecs =
                    m_Config.TriggerDelaySec - timingConfig.PostTriggerDelay /
                    ToronadoDigitalIf.SampleClockRate;
                m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
            }
            if (m_T2DigitalIf.AverageDetectorInUse != 0)
            {
                m_Config.TriggerConfig.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
                m_Config.GateConfig.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
            }
            else
            {
                m_Config.TriggerConfig.TrigData = SacqTriggerConfig.TrigDataType.Video;
                m_Config.GateConfig.TrigData = SacqTriggerConfig.TrigDataType.Video;
            }
            // The buffer reuse rule for the Continuous gate method is the same as in
            // LateConfigure.
            if (GateMethod.Continuous == m_Config.GateConfig.GateMethod)
            {
                b_NewCaptureBuffer = false;
            }
            if (m_RosenFell_Active && m_Config.FirstBucketOdd)
            {
                timingConfig.FirstBucketOdd = 1;
            }
            // Same order as LateConfigure: timing, then capture, then trigger and gate. The first
            // failure returns false.
            if (!m_ToronadoTrigger.SetupTiming(timingConfig))
            {
                return false;
            }
            if (!m_T2DmaDriver.SetupCapture(m_CaptureConfig, b_NewCaptureBuffer))
            {
                return false;
            }
            if (!m_ToronadoTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler)
                || !m_ToronadoGate.SetupGate(m_Config.GateConfig))
            {
                return false;
            }

            return retval;
        }

        /// <summary>
        /// Fetches the RBW switching gain error when corrections are on and the alignment object
        /// was bound. Any exception turns into a false return and leaves m_AmpErrorsRbwGain at the
        /// value LateConfigure reset it to.
        /// </summary>
        public override bool PreAlign(AbortHandler abortHandler)
        {
            bool retval = true;
            if ((m_RbwAlignment != null) && (m_Config.UseCorrections))
            {
                try
                {
                    // The gain error is added to the gain term in SetupTrigger and in every
                    // scaling path, so it has to be set before those run.
                    m_AmpErrorsRbwGain
                        = m_RbwAlignment.getGainError(abortHandler, false);
                }
                catch (Exception)
                {
                    retval = false;
                }
            }
            return retval;
        }

        /// <summary>
        /// implementation for the Physics to call us back
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            // scale and offset don't matter for FFT, so just set them to
            // something and don't measure the image reject
            double videoScale = 0.0;
            // Both start at zero and are filled by reference, first by DeriveSlopeAndOffset for
            // trigger-pulse outputs and then by LogMag_dBm_Factors.
            double videoOffset = 0.0;

            // Only the three trigger-pulse analog output types configure the video output with a
            // derived offset. AnalogOutType.None cleans the output, and every other type leaves it
            // alone.
            if (m_Config.AnalogOutType == AnalogOutType.ScaledLogMagWithTriggerPulse
                || m_Config.AnalogOutType == AnalogOutType.ScaledVoltsWithTriggerPulse
                || m_Config.AnalogOutType == AnalogOutType.LogMagWithTriggerPulse)
            {
                // Gain term example: FeGain 20, StartFreqRfFlatGain 1.5 and RBW error 0.2 give
                // 20+11.12+1.5+0.2 = 32.82. Unlike the data scaling paths, this term includes the
                // start-frequency flat gain and leaves out over-sweep compensation.
                m_T2BucketCompensator.DeriveSlopeAndOffset(ref videoScale,
                    ref videoOffset,
                    m_Config.FeGain - m_AmplitudeAdjustmentForT2
                    + m_Config.StartFreqRfFlatGain + m_AmpErrorsRbwGain);

                bool z_ZeroSpanDisplay;
                // Limited also cleans the video output first. Limited and Default show the
                // zero-span display, while Zero and any other state do not.
                switch (m_Config.AnalogOutZeroSpanState)
                {
                    case AnalogOutZeroSpanState.Limited:
                        m_ToronadoVideoOut.CleanVideoOut(); // password for no video funny business
                        z_ZeroSpanDisplay = true;
                        break;
                    case AnalogOutZeroSpanState.Default:
                        z_ZeroSpanDisplay = true;
                        break;
                    case AnalogOutZeroSpanState.Zero:
                    default:
                        z_ZeroSpanDisplay = false;
                        break;
                }

                // Power Reference Out
                m_ToronadoVideoOut.SetVideoOut(m_Config.AnalogOutType,
                    m_Config.ScaleType,
                    m_Config.ScalePerDiv,
                    m_Config.RefLevel,
                    videoOffset,
                    m_Config.AttenuationValue,
                    z_ZeroSpanDisplay);
            }
            else if (m_Config.AnalogOutType == AnalogOutType.None)
            {
                m_ToronadoVideoOut.CleanVideoOut(); // Password for no video funny business
            }

            if (m_Config.GateConfig.RFPreselStepMode)
            {
                // In RF preselector step mode the video hold is suppressed before the trigger
                // factors are computed.
                m_T2DigitalIf.SuppressHoldVideo = 1;
            }
            // The same gain term as above produces the log-magnitude scale and offset that the
            // trigger and gate compare against. If this fails, the method reports a missing
            // resource before arming anything.
            if (!m_T2BucketCompensator.LogMag_dBm_Factors(ref videoScale,
                ref videoOffset,
                m_Config.FeGain - m_AmplitudeAdjustmentForT2
                + m_Config.StartFreqRfFlatGain + m_AmpErrorsRbwGain))
            {
                return SacqReturnCODE.sacqReturnRESOURCE_MISSING;
            }

            // The trigger and gate receive identical scale and offset, so both thresholds use the
            // same units.
            m_Config.TriggerConfig.VideoScale = videoScale;
            m_Config.GateConfig.VideoScale = videoScale;
            m_Config.TriggerConfig.VideoOffset = videoOffset;
            m_Config.GateConfig.VideoOffset = videoOffset;

            //start over-range device
            if (m_OverloadDetector != null)
            {
                // The overload detector is armed before the gate is enabled, so the whole gated
                // capture is monitored.
                m_OverloadDetector.Arm();
            }

            // The RF preselector overload latch is reset only when the preselector routes to
            // ToAtten1dB. CheckOverloadStatus reads it only under the same condition.
            if ((m_rfpreselInputControl != null) &&
                (m_rfPreselector != null) &&
                (m_rfPreselector.RFPreselectorRoute == RFPreselectorRoute.ToAtten1dB))
            {
                m_rfpreselInputControl.ResetHardwareOverload();
            }

            // actually start gate
            if (!m_ToronadoGate.EnableGate(m_Config.GateConfig, abortHandler))
            {
                // A gate enable failure is reported as a trigger configuration failure.
                return SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
            }

            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Arm the trigger.
        /// </summary>
        /// <param name="abortHandler">abort handling class</param>
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            // The return value of the trigger's ArmTrigger is not checked, so this method always
            // reports OK.
            m_ToronadoTrigger.ArmTrigger(m_Config.TriggerConfig, abortHandler);
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Verify trigger settles if we are doing this with a
        /// triggered measurement with a time out. and early gate configure
        /// </summary>
        /// <param name="abortHandler">abortsigcaps handler</param>
        /// <returns>SacqReturnCODE.sacqReturnOK if successful, and error
        /// code otherwise</returns>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            // Trigger events are held back during verification for exact gate counts and
            // continuous capture. Every exit below signals the held events and clears the flag.
            m_Config.TriggerConfig.DelayTriggerEvents =
                m_Config.GateConfig.ExactNumberOfGates ||
                m_Config.ContinuousCapture;

            // When verification fails, the held events are released before returning, so they are
            // not left pending.
            SacqReturnCODE code = m_ToronadoTrigger.VerifyTrigger(
                m_Config.TriggerConfig, abortHandler);
            if (code != SacqReturnCODE.sacqReturnOK)
            {
                m_Config.TriggerConfig.SignalDelayedTriggerEvents();
                m_Config.TriggerConfig.DelayTriggerEvents = false;
                return code;
            }

            if (m_Config.ContinuousCapture)
            {
                // Continuous capture also requires a valid trigger, and a failure is handled the
                // same way.
                code = m_ToronadoTrigger.VerifyTrigValid(abortHandler);
                if (code != SacqReturnCODE.sacqReturnOK)
                {
                    m_Config.TriggerConfig.SignalDelayedTriggerEvents();
                    m_Config.TriggerConfig.DelayTriggerEvents = false;
                    return code;
                }
            }

            // Software-driven TG gating, meaning TG state without a source trigger, or RF
            // preselector step mode, fires the gate from the CPU once and then waits for it to
            // finish.
            if ((m_CaptureConfig.TGState && (
                m_Config.GateConfig.TGTriggerType == SourceTriggerSource.None))
                || m_CaptureConfig.RFPreselStepMode)
            {
                // Arm and trigger the hardware
                m_ToronadoGate.ml_GateArmCpuRdy.Set(1);
                // The gate trigger is enabled and the CPU trigger latch is driven 0, 1, 0, so each
                // call gives one low-to-high transition.
                m_ToronadoGate.ml_GateTrigEnable.Set(1);
                m_ToronadoGate.ml_GateCpuTrig.Set(0);
                m_ToronadoGate.ml_GateCpuTrig.Set(1);
                m_ToronadoGate.ml_GateCpuTrig.Set(0);

                // Wait for the Alarm to complete
                // Wait Gate Duration + 1ms Wait Time + 7.68/IfBw 
                // This will satisfy the NPL requirement that the gate control
                // signals are stable for at least 7.68/IfBw
                double WaitTime = 0;
                // Example wait: a 2 ms first gate with IfBw 10 kHz gives 0.002 + 0.001 + 0.000768
                // = 3.768 ms. If no duration array is set, GateDuration is used instead.
                if ((null != m_Config.GateConfig.GateDurationsSec) &&
                    (m_Config.GateConfig.GateDurationsSec.Length > 0))
                {
                    WaitTime = m_Config.GateConfig.GateDurationsSec[0];
                }
                else
                {
                    WaitTime = m_Config.GateConfig.GateDuration;
                }
                WaitTime += 0.001 + 7.68 / m_Config.IfBw;
                SystemTimer.Tarry(WaitTime);

            }
            else if (m_Config.GateConfig.ExactNumberOfGates)
            {
                // Both trigger outputs are saved and disabled while the CPU fills discarded
                // buckets, then restored, so the fill-up pulses do not appear on those outputs.
                bool trigout1 = m_TrigOutRouter.EnableTrigger1Out;
                bool trigout2 = m_TrigOutRouter.EnableTrigger2Out;
                m_TrigOutRouter.EnableTrigger1Out = false;
                m_TrigOutRouter.EnableTrigger2Out = false;

                m_ToronadoGate.FillUpDiscardedBucketsWithCPUGateTrigger(m_Config, abortHandler);

                m_TrigOutRouter.EnableTrigger1Out = trigout1;
                m_TrigOutRouter.EnableTrigger2Out = trigout2;
            }
            // Reached on the success path; it releases the trigger events held since the top of
            // the method.
            m_Config.TriggerConfig.SignalDelayedTriggerEvents();
            m_Config.TriggerConfig.DelayTriggerEvents = false;

            if (m_TrigOutRouter != null)
            {
                // The router is told measuring has started only on the starting segment.
                // AutoRetrieval tells it measuring has stopped on the ending segment.
                if (m_Config.StartSegment)
                {
                    m_TrigOutRouter.MeasuringStarted();
                }
            }

            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// implementation of the base method to wait for the recording to end and grab data
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            // Stays false when config or result is missing, so retrieval reports failure without
            // touching hardware.
            bool retVal = false;

            if ((m_Config != null) && (m_Result != null))
            {
                // make sure we have an acceptable segment
                if (m_RawData == null || m_RawData.MaxLength <
                    m_CaptureConfig.TotalPoints)
                {
                    // A new segment is requested only when the current one is missing or too
                    // small. Otherwise the existing segment is resized, which avoids reallocating
                    // on every sweep.
                    m_RawData = MemoryManager.GetSegmentInt(
                        (int)m_CaptureConfig.TotalPoints);
                }
                else
                {
                    m_RawData.Resize((int)m_CaptureConfig.TotalPoints);
                }
                // Fills m_RawData with TotalPoints interleaved words from the DMA driver.
                retVal = m_T2DmaDriver.GetData(m_RawData,
                    m_CaptureConfig.TotalPoints, true, abortHandler);

                // Sweep-end verification is skipped for the Continuous gate method and for strip
                // chart mode.
                if (retVal && (GateMethod.Continuous
                    != m_Config.GateConfig.GateMethod)
                    && (!m_Config.TriggerConfig.StripChartMode))
                {
                    retVal = m_ToronadoTrigger.VerifySweepEnd(abortHandler);
                }
                if (m_TrigOutRouter != null)
                {
                    // Called even when GetData failed, so the router always sees the end of the
                    // final segment.
                    if (m_Config.EndSegment)
                    {
                        m_TrigOutRouter.MeasuringStopped();
                    }
                }

                // See if we received enough data
                if (m_Result.Signal.Data.Length < m_Config.AcquisitionPoints)
                {
                    // A result signal shorter than AcquisitionPoints fails the retrieval, even if
                    // the data transfer itself succeeded.
                    retVal = false;
                }

                if (retVal)
                {
                    // have valid data
                    if (m_Config.TriggerDelaySec < 0)
                    {
                        // Undoes the extra post-trigger bucket added by LateConfigure for negative
                        // delays, counting it as stale data instead. This changes m_CaptureConfig
                        // for the later copy steps.
                        m_CaptureConfig.PostTriggerCount--;
                        m_CaptureConfig.StaleDataCount++;
                    }

                    if (m_Config.Interpolating)
                    {
                        // The interpolator needs to know about what is in the PRE_LRN array
                        // and what is in the POST_LRN array, so we need to make these values
                        // look like the bucket values would.
                        ToronadoDmaDriver.CaptureConfig CompensatedValues
                            = new ToronadoDmaDriver.CaptureConfig();
                        // Raw buckets per output point. For example, 10000 buckets over 1001
                        // points gives 10. A single acquisition point skips the division.
                        double interpolator_repetitions = m_Config.SweepTime
                            * (ToronadoDigitalIf.SampleClockRate
                                / m_Config.BucketLengthCount);
                        if (m_Config.AcquisitionPoints > 1)
                            interpolator_repetitions
                                /= m_Config.AcquisitionPoints - 1;
                        // With 10 repetitions, 25 pre-trigger buckets become (int)(2.5+0.5)=3
                        // points. The remaining 998 of 1001 go to post-trigger.
                        CompensatedValues.PreTriggerCount =
                            (uint)(m_CaptureConfig.PreTriggerCount /
                                interpolator_repetitions + 0.5);
                        if (CompensatedValues.PreTriggerCount <
                            (uint)m_Config.AcquisitionPoints)
                            CompensatedValues.PostTriggerCount =
                                (uint)m_Config.AcquisitionPoints -
                                CompensatedValues.PreTriggerCount;
                        else
                            CompensatedValues.PostTriggerCount = 0;
                        // Discards are rounded up to whole points, so 4 buckets at 10 repetitions
                        // count as 1 point.
                        CompensatedValues.DiscardedCount =
                            (uint)Math.Ceiling(m_CaptureConfig.DiscardedCount /
                                interpolator_repetitions);
                        // Stale points are whatever is left of the rounded-up total after the
                        // pre-trigger, post-trigger and discarded points are taken out.
                        CompensatedValues.StaleDataCount =
                            (uint)Math.Ceiling(
                                m_CaptureConfig.TotalCount /
                                interpolator_repetitions) -
                                CompensatedValues.PreTriggerCount -
                                CompensatedValues.PostTriggerCount -
                                CompensatedValues.DiscardedCount;
                        CompensatedValues.Channels =
                            m_CaptureConfig.Channels;


                        // The raw value for 2.0 dB, passed to the interpolator as its correction
                        // argument.
                        uint OneDBCorrection
                            = m_T2BucketCompensator.RawFromDecibel(2.0);

                        // FirstSampleIndex works in bucket units. The DMA trigger offset is
                        // divided by the channel count because the buffer interleaves channels.
                        int TriggerIndex =
                            (int)m_ToronadoTrigger.FirstSampleIndex(
                                m_CaptureConfig,
                                (uint)m_T2DmaDriver.TriggerOffset / m_CaptureConfig.Channels,
                                m_RosenFell_Active );

                        // We still have the trigger index in bucket domain
                        // so we need to convert it over to poststip domain.
                        TriggerIndex = (int)Math.Ceiling(
                            TriggerIndex / interpolator_repetitions);

                        // DetectorInfo maps each hardware channel to a config detector slot. A
                        // slot index of -1 means the channel is skipped.
                        DetectorInfo[] detInfo = m_T2DigitalIf.DetectorInfo;
                        int nChannelsUsed = m_T2DigitalIf.ChannelsUsed;

                        // The interpolation span is the larger of the pre-trigger time and the
                        // segment sweep time.
                        double deltaT = -1.0 * m_Config.TriggerDelaySec;
                        if (m_Config.SegSweeptime > deltaT)
                        {
                            deltaT = m_Config.SegSweeptime;
                        }
                        // make sure we have an acceptable segment
                        if (m_InterpolatedData == null
                            || m_InterpolatedData.MaxLength < CompensatedValues.TotalPoints / nChannelsUsed)
                        {
                            // Sized per channel: total points divided by the number of channels in
                            // use.
                            m_InterpolatedData = MemoryManager.GetSegmentDouble((int)
                                (CompensatedValues.TotalPoints / nChannelsUsed));
                        }
                        else
                        {
                            m_InterpolatedData.Resize((int)
                                (CompensatedValues.TotalPoints / nChannelsUsed));
                        }
                        for (int k = 0; k < nChannelsUsed; k++)
                        {
                            int index = detInfo[k].index;

                            // Points from the trigger to the end of the compensated data, capped
                            // at the pre-trigger plus post-trigger count.
                            int NumberOfPointsToCopy =
                                Math.Min((int)CompensatedValues.TotalCount - TriggerIndex,
                                    (int)(CompensatedValues.PreTriggerCount
                                        + CompensatedValues.PostTriggerCount));

                            if (index != -1)
                            {
                                // Interpolates channel k of the interleaved raw data into
                                // m_InterpolatedData. The detector mode and average type come from
                                // the config slot mapped to this channel.
                                m_Interpolator.Interpolate(m_RawData,
                                    k, (int)m_CaptureConfig.TotalCount,
                                    nChannelsUsed,
                                    m_InterpolatedData,
                                    (int)CompensatedValues.PreTriggerCount + (int)CompensatedValues.PostTriggerCount,
                                    deltaT,
                                    ToronadoDigitalIf.SampleClockRate,
                                    (int)(CompensatedValues.DiscardedCount
                                        + CompensatedValues.StaleDataCount),
                                    m_Config.DetectionModes[index],
                                    m_Config.AverageTypes[index],
                                    OneDBCorrection);

                                // Capped by the destination length so the copy never writes past
                                // the result signal.
                                NumberOfPointsToCopy =
                                    Math.Min(m_Result.Signals[index].Data.Length,
                                             NumberOfPointsToCopy);

                                // First copy: from the trigger index onward into the start of the
                                // result signal.
                                retVal = m_T2BucketCompensator.ScaleAndCopy(
                                    m_InterpolatedData, TriggerIndex, // start at trigger index, trace starts at first trigger point.
                                    NumberOfPointsToCopy,
                                    m_Result.Signals[index], 0,
                                    m_Config.FeGain
                                        - m_AmplitudeAdjustmentForT2 + m_AmpErrorsRbwGain
                                        - m_AmpErrorsOverSweepComp);
                                // Last must *not* be blank, there is no discard hardware,
                                // so the discards are accumulated at the end of the sweep.
                                // If we have fewer collected values, we'll just
                                // get over-wrriten blanks, so just make sure we start copying
                                // in the right place.
                                int nextCopyCount =
                                    Math.Max(0,
                                        (int)CompensatedValues.TotalCount
                                            - NumberOfPointsToCopy
                                            - (int)CompensatedValues.DiscardedCount
                                            - (int)CompensatedValues.StaleDataCount);

                                // Second copy: data from the start of the buffer goes after the
                                // first block, capped by the space left in the signal and never
                                // below zero.
                                nextCopyCount = Math.Min(m_Result.Signals[index].Data.Length
                                                         - NumberOfPointsToCopy,
                                                         nextCopyCount);

                                // retVal takes the result of this second copy, so it reflects the
                                // last copy done for the last channel processed.
                                retVal = m_T2BucketCompensator.ScaleAndCopy(
                                    m_InterpolatedData, 0,
                                    nextCopyCount,
                                    m_Result.Signals[index], NumberOfPointsToCopy,
                                    m_Config.FeGain
                                        - m_AmplitudeAdjustmentForT2
                                        + m_AmpErrorsRbwGain - m_AmpErrorsOverSweepComp);
                            }
                        }
                    }
                    else
                    {
                        // Without interpolation, the raw buckets are scaled straight into the
                        // result signals.
                        retVal = ScaleAndCopy(m_RawData);
                    }

                    if (retVal)
                    {
                        // Every non-null signal gets the same time step. For example, SegSweeptime
                        // 0.1 s over 1000 points gives 100 µs.
                        for (int i = 0; i < m_Result.Signals.Length; i++)
                        {
                            if (m_Result.Signals[i] != null)
                            {
                                m_Result.Signals[i].Xincrement
                                    = m_Config.SegSweeptime
                                    / m_Config.AcquisitionPoints;
                            }
                        }
                    }
                }
            }
            return retVal;
        }


        /// <summary>
        /// record (and emit, as needed) data as it blows by in the trace
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        public override void IncrementalUpdate(
            object sender, IncrementalUpdateEventArgs eventArgs)
        {
            // Stays false in interpolating mode, where no copy is done here, so the callback below
            // then reports a bad segment.
            bool successful = false;
            SacqReturnCODE resultCode = SacqReturnCODE.sacqReturnOK;
            int currentIncDataSegment = eventArgs.IncDataSegment;
            int newIncBuckets = eventArgs.NewIncrementalBuckets;
            ArraySegmentEx<int> buffer = eventArgs.Buffer;

            // Without interpolation, each incremental chunk is scaled straight from the driver's
            // buffer, and overload status is refreshed for it.
            if (!m_Config.Interpolating)
            {
                successful = ScaleAndCopy(buffer);

                if (successful)
                {
                    for (int i = 0; i < m_Result.Signals.Length; i++)
                    {
                        if (m_Result.Signals[i] != null)
                        {
                            m_Result.Signals[i].Xincrement
                                = m_Config.SegSweeptime
                                / m_Config.AcquisitionPoints;
                        }
                    }
                }

                CheckOverloadStatus();
            }

            // The caller's update method, if set, gets the segment number, the new bucket count
            // and OK or BAD_SEGMENT depending on whether the copy succeeded.
            if (m_Config.UpdateIntervalMethod != null)
            {
                resultCode = successful ?
                    SacqReturnCODE.sacqReturnOK :
                    SacqReturnCODE.sacqReturnBAD_SEGMENT;
                m_Config.UpdateIntervalMethod(
                    currentIncDataSegment, newIncBuckets, resultCode);
            }
        }

        /// <summary>
        /// stuff after we are done with data accumulation
        /// </summary>
        /// <returns></returns>
        public override bool PostAcquire()
        {
            bool retval = true;
            // Reads the final overload state into the result after the data has been collected.
            // The return value is always true.
            CheckOverloadStatus();
            return retval;
        }

        /// <summary>
        /// all devices no longer needed, stop using them, but don't forget any setup info
        /// </summary>
        /// <returns></returns>
        public override bool DoneWithHw()
        {
            bool retval = true;

            if (m_ToronadoTrigger != null)
            {
                // Shuts the trigger down before the holdoff reload. The reload happens only at the
                // end of a multi-segment sweep, and only for a positive holdoff.
                m_ToronadoTrigger.ShutdownTrigger(m_Config.TriggerConfig);
                double newTriggerHoldoff
                    = m_Config.TriggerConfig.TriggerHoldoff;
                if (m_Config.MultiSegmentSweep && m_Config.EndSegment)
                {
                    if (newTriggerHoldoff > 0.0)
                    {
                        m_ToronadoTrigger.ReloadTriggerHoldoff(newTriggerHoldoff);
                    }
                }
            }

            if(m_T2Receiver != null)
            {
                // The receiver is stopped even when no trigger exists. Each device is checked
                // separately, so any bound device is still shut down.
                m_T2Receiver.Stop();
            }

            if (m_ToronadoGate != null)
            {
                // Gate shutdown comes last. Nothing here clears m_Config or m_CaptureConfig, so
                // the setup info is kept.
                m_ToronadoGate.ShutdownGate();
            }

            return retval;
        }

        /// <summary>
        /// post process the acquired data
        /// </summary>
        /// <returns></returns>
        public override bool FinalPostProcess()
        {
            // No post-processing is done; the method always reports success.
            bool retval = true;
            return retval;
        }

        /// <summary>
        /// fills in basic result data only, stolen from sig caps, calls physics to do same
        /// </summary>
        /// <param name="config"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public virtual bool PreviewSetupData(SacqBucketConfig config,
            SacqBaseResult result)
        {
            bool retval = true;
            try
            {
                // Throws InvalidCastException when the result is not a bucket result. The catch
                // below turns that, or any other exception, into false, and any fields set before
                // the failure stay set.
                SacqBucketResult bucketResult = (SacqBucketResult)result;

                // Uses only the Preview methods of the digital IF, so no hardware setting is
                // changed.
                result.ActualIFBW =
                    m_T2DigitalIf.PreviewIfBandwidth(config.IfBw, config.IfBwType);
                result.ActualIFType = IFTypes.Narrowband;
                // The decimation ratio depends on IF bandwidth, bandwidth type and video
                // decimation.
                result.DecimationRatio = m_T2DigitalIf.PreviewIQDecRate(config.IfBw,
                    config.IfBwType, config.VideoDecimation);
                // The IF bandwidth delay is computed for bucket capture at the config's sweep
                // rate.
                result.IfBwDelay =
                    m_T2DigitalIf.PreviewIfBwDelay(config.IfBw,
                        config.IfBwType, SacqCaptureSELECT.sacqBUCKETcapture, config.SweepRate);
            }
            catch (Exception)
            {
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// erase alignment cookies
        /// </summary>
        public override void ClearAlignments()
        {
            if (m_RbwAlignment != null)
            {
                // Clears the stored RBW alignment. The next PreAlign will fetch the gain error
                // again.
                m_RbwAlignment.Clear();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Setup the gate time for next bucket in software control mode
        /// when bucket width is smaller than gate time
        /// </summary>
        /// <param name="abortHandler"></param>
        protected void SetupNextGate(AbortHandler abortHandler)
        {
            // Holds the wait in seconds before the gate is re-armed for the next bucket.
            double gateHoldTime;

            // Same condition the DMA driver callback was registered under. If none of these modes
            // is active, the call does nothing.
            if (m_Config.GateConfig.SoftwareGateControl
                || (m_Config.GateConfig.TGState && m_Config.GateConfig.TGTriggerType.Equals(SourceTriggerSource.None))
                || m_Config.GateConfig.RFPreselStepMode)
            {
                // Source-point triggering takes priority. The synthesizer backup step runs only
                // for software gate control without TG source triggering.
                if (m_Config.GateConfig.TGState && m_Config.GateConfig.TGTriggerType.Equals(SourceTriggerSource.None))
                {
                    m_ExtSourceControl.PointTriggerSource();
                }
                else if (m_Config.GateConfig.SoftwareGateControl)
                {
                    m_Synth.SoftwareGateControlBackupStep();
                }

                if (m_Config.GateConfig.RFPreselStepMode)
                {
                    // RF preselector step mode waits out the rest of the holdoff. For example,
                    // holdoff 10 ms minus delay 2 ms minus duration 5 ms gives 3 ms, clamped at
                    // zero.
                    gateHoldTime =
                        m_Config.GateConfig.GateHoldoff -
                        m_Config.GateConfig.GateDelay -
                        m_Config.GateConfig.GateDuration;

                    if (gateHoldTime < 0)
                    {
                        gateHoldTime = 0;
                    }
                    // Below 1 kHz IF bandwidth the wait is stretched by 1.3, so the 3 ms example
                    // becomes 3.9 ms.
                    if (m_Config.IfBw < 1000.0)
                    {
                        gateHoldTime *= 1.3;
                    }
                }
                else
                {
                    // Wait RBW driver settle time
                    gateHoldTime = 7.68/ m_Config.IfBw;
                }

                // The gate arm signal is asserted only after the wait has elapsed.
                SystemTimer.Tarry(gateHoldTime);
                m_ToronadoGate.AssertGateArmSignal(abortHandler);
            }
        }

        /// <summary>
        /// helper method to copy data into the result object signal
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private bool ScaleAndCopy(ArraySegmentEx<int> input)
        {
            // Stays false when no channel is copied, for example when every detector entry is
            // skipped.
            bool retVal = false;

            if ((m_Config != null) && (m_Result != null))
            {
                // copy the data
                DetectorInfo[] detAry = m_T2DigitalIf.DetectorInfo;
                int triggerIndex = 0;

                // Continuous capture always copies from index 0, because each incremental chunk
                // starts at its own beginning.
                if (m_Config.ContinuousCapture)
                {
                    // continuous mode is always at 0 because it is for inc acq
                    triggerIndex = 0;
                }
                else
                {
					// Free-run zero span passes a trigger offset of 0 to FirstSampleIndex. Every
					// other case passes the DMA trigger offset divided by the channel count.
					if (   ((m_Config.TriggerConfig.TriggerType) == TriggerSource.FreeRun) 
						&& (m_Config.SweepRate == 0))
					{
						triggerIndex =
						  (int)m_ToronadoTrigger.FirstSampleIndex(
						  m_CaptureConfig,
						  0,
						  m_RosenFell_Active);
					}
					else
					{
						triggerIndex =
						  (int)m_ToronadoTrigger.FirstSampleIndex(
						  m_CaptureConfig,
						  (uint)m_T2DmaDriver.TriggerOffset / m_CaptureConfig.Channels,
						  m_RosenFell_Active);
					}
                }

                // Channels are interleaved in the input, and each channel j is copied with a
                // stride of channelsUsed.
                int channelsUsed = m_T2DigitalIf.ChannelsUsed;
                for (int j = 0; j < channelsUsed; j++)
                {
                    // Points from the trigger to the end of the capture, capped at the pre-trigger
                    // plus post-trigger count.
                    int numberOfPointsToCopy
                        = Math.Min((int)m_CaptureConfig.TotalCount - triggerIndex,
                            (int)(m_CaptureConfig.PreTriggerCount
                                + m_CaptureConfig.PostTriggerCount));

                    int avgCntOffset = detAry[j].avgCntOffset;
                    int index = detAry[j].index;
                    // Channels with no detector slot, and those whose bitfield is 6 or 14, are
                    // left out of the result.
                    if ((index != -1) && (detAry[j].bitfield != 6)
                        && (detAry[j].bitfield != 14))
                    {
                        // Uses FeGain without the start-frequency flat gain, minus the fixed T2
                        // offset, plus the RBW error, minus the over-sweep compensation.
                        double feldsparGain = m_Config.FeGain
                            - m_AmplitudeAdjustmentForT2
                            + m_AmpErrorsRbwGain
                            - m_AmpErrorsOverSweepComp;

                        numberOfPointsToCopy = Math.Min(m_Result.Signals[index].Data.Length, numberOfPointsToCopy);
                        // The start index is triggerIndex*Channels + j. For example, with 2
                        // channels and trigger index 30, channel 1 starts at word 61.
                        retVal = m_T2BucketCompensator.ScaleAndCopy(input,
                            triggerIndex * (int)m_CaptureConfig.Channels + j,
                            numberOfPointsToCopy,
                            channelsUsed,
                            m_Result.Signals[index], 
                            0,
                            feldsparGain,
                            m_Config.DetectionModes[detAry[j].index],
                            m_Config.AverageTypes[detAry[j].index],
                            avgCntOffset);

                        // Discards from prior to sweep data get stuffed at the end
                        // of the sweep.  If by chance we have less data than we thought
                        // we would, avoid overwriting actual data by not copying any
                        int nextCopyCount =
                            Math.Max(0,
                                (int)m_CaptureConfig.TotalCount
                                    - numberOfPointsToCopy
                                    - (int)m_CaptureConfig.DiscardedCount
                                    - (int)m_CaptureConfig.StaleDataCount);

                        // Remaining points are copied after the first block. For example,
                        // TotalCount 1000 with 900 copied, 20 discarded and 30 stale leaves 50,
                        // capped by the space left in the signal.
                        nextCopyCount = Math.Min(m_Result.Signals[index].Data.Length -
                                                 numberOfPointsToCopy,
                                                 nextCopyCount);

                        // &= makes the method succeed only if both copies for this channel
                        // succeed.
                        retVal &= m_T2BucketCompensator.ScaleAndCopy(input, j,
                            nextCopyCount,
                            channelsUsed,
                            m_Result.Signals[index], numberOfPointsToCopy,
                            feldsparGain,
                            m_Config.DetectionModes[detAry[j].index],
                            m_Config.AverageTypes[detAry[j].index],
                            avgCntOffset);
                    }
                }
            }
            return retVal;
        }


        /// <summary>
        /// Check overload status
        /// </summary>
        private void CheckOverloadStatus()
        {
            // The hardware status is read first, so Overloaded reflects the latest state.
            m_OverloadDetector.ReportStatus();
            m_Result.ADCOverRange = m_OverloadDetector.Overloaded;
            // The RF preselector overload is queried, reported and copied into the result only on
            // the ToAtten1dB route; otherwise RFPreselOverloaded keeps its previous value.
            if ((m_rfpreselInputControl != null) &&
                (m_rfPreselector != null) &&
                (m_rfPreselector.RFPreselectorRoute == RFPreselectorRoute.ToAtten1dB))
            {
                m_rfpreselInputControl.QueryRFPreselOverloadStatus();
                m_rfpreselInputControl.ReportRFPreselOverloadStatus();
                m_Result.RFPreselOverloaded = m_rfpreselInputControl.RFPreselectorOverloaded;
            }
        }

        /// <summary>
        /// Setup the Feldspar ADC Receiver
        /// </summary>
        /// <param name="filterType">The type of filter to use</param>
        /// <returns>boolean that indicates success</returns>
        public bool SetupReceiver(int filterType)
        {
            // Each receiver step overwrites retVal, so only the final SetupReceiver call decides
            // success.
            bool retVal = true;

            // A new receiver config is built on every call. Only the second receiver channel's
            // entry is filled in.
            SacqReceiverConfig config = new SacqReceiverConfig();

            // Setup the receiver config
            if (retVal)
            {
                // Select the correct IF route via the latches
                if ((ml_AdcSelect != null) && (ml_AdcSelect.Bound))
                {
                    // The narrowband IF type and ADC select 0 are applied only when the ADC select
                    // latch is bound.
                    config.IFType = IFTypes.Narrowband;
                    ml_AdcSelect.Set(0);
                }

                // Other Setup
                config.RequestType = SacqReqTypes.SAAcq;

                // Set the Channel One config accordingly
                config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].SampleRate
                    = ToronadoDigitalIf.SampleClockRate;
                // The channel takes ADC IF data, uses the FromFeldB_ToExt1 auxiliary mux, and is
                // tuned to the receiver's swept bucket IF frequency.
                config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                    ChannelDataInput = InputModeEnum.AdcIfData;
                config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                    AuxiliaryMuxConnection = AuxiliaryMuxConnections.FromFeldB_ToExt1;
                config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].CenterFrequency =
                    m_T2Receiver.SweptBucketIfFrequency;


                // Set Input Filter
                if (filterType == 0) //Flattop
                {
                    // Type 0: custom taps from m_FeldsparInputFilterTaps, with the delay set to
                    // half the tap count. For example, 64 taps give a delay of 32.
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterShape = ChannelFilterShapeEnum.Custom;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterBandwidth = 1;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterTaps = m_FeldsparInputFilterTaps.Taps;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterTapCount = m_FeldsparInputFilterTaps.Taps.Length;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterDelay = m_FeldsparInputFilterTaps.Taps.Length / 2;
                }
                else if (filterType == 1)  //Gaussian
                {
                    // LateConfigure passes 0 and LateConfigureForAnalogDemod passes 1. Types 2 and
                    // 3 are also handled, and any other value leaves the input filter at the
                    // config's defaults.
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterShape = ChannelFilterShapeEnum.Gaussian;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterBandwidth = 0.4;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterDelay = 0;
                }
                else if (filterType == 2)  //Flat 
                {
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterShape = ChannelFilterShapeEnum.Butterworth;//Flat's result in negative imagejust use simple HPF
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterBandwidth = 0.4;
                }
                else if (filterType == 3)  //Low pass filter for range-time        
                {
                    // Type 3 loads complex taps through GetFilterTaps. The tap count is the array
                    // length, 512 values for 256 taps.
                    double[] filterTaps = GetFilterTaps();
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterShape = ChannelFilterShapeEnum.Custom;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterBandwidth = 1;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterTaps = filterTaps;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterTapCount = filterTaps.Length;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        InputFilterDelay = 0;
                }

                // Turns off triggering and the arm requirement on the first receiver channel,
                // reached through the nested ReceiverApi when all three references are present.
                if (m_T2Receiver != null && m_T2Receiver.ReceiverApi != null && m_T2Receiver.ReceiverApi.ReceiverApi != null)
                {
                    (m_T2Receiver.ReceiverApi.ReceiverApi as Agilent.CommonBaseband.HWControl.ReceiverSettings)
                        .Channels[(int)ReceiverChannelIndexes.RecChanOne].
                        TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.None;
                    (m_T2Receiver.ReceiverApi.ReceiverApi as Agilent.CommonBaseband.HWControl.ReceiverSettings)
                        .Channels[(int)ReceiverChannelIndexes.RecChanOne].TriggerArmRequired = false;
                }

                // Chirp mode swaps in the chirp sample rate, a fixed center frequency, custom
                // decimating channel taps from the chirp config, and a delay of 128.
                if (m_chirpConfig.UseChirpFilter)
                {
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].SampleRate
                      = m_chirpConfig.FeldsparSampleRate_Hz;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].CenterFrequency
                        = 2.25E7;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        ChannelFilterShape = ChannelFilterShapeEnum.Custom;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        ChannelFilterMode = FilterModes.EnableDecimation;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        ChannelFilterTapCount = tapCount;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        ChannelFilterTaps = m_chirpConfig.ChannelFilterTaps;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        ChannelFilterDelay = tapCount / 2; 
                }
                else
                {
                    // Without chirp, the channel filter is a non-decimating Gaussian with 256
                    // taps.
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        ChannelFilterMode = FilterModes.NoDecimation;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        ChannelFilterShape = ChannelFilterShapeEnum.Gaussian;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        ChannelFilterTapCount = tapCount;
                }

                // Setup the tuning path and receiver
                retVal = m_T2Receiver.PreSetupReceiver();


                // Chirp mode after a non-SAAcq acquisition first brings the receiver up at the
                // narrowband maximum rate with the auxiliary mux off and DIF source 0. After 14 µs
                // it reconfigures for chirp sampling.
                if (m_chirpConfig.UseChirpFilter && (m_T2DigitalIf.CurrentAcquisitionType != SacqReqTypes.SAAcq))
                {
                    //first reconfigure receiver for normal (non chirp) sampling
                    ml_DifSourceSelect.Set(0);
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].SampleRate
                      = m_T2Receiver.MaxSampleRateNarrowBand;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        AuxiliaryMuxConnection = AuxiliaryMuxConnections.None;
                    config.SynchUpReceiver = true;
                    retVal = m_T2Receiver.SetupReceiver(config);
                    // The 14 µs pause separates the normal-rate setup from the chirp
                    // reconfiguration that follows.
                    SystemTimer.Tarry(14e-6);

                    //now reconfigure receiver for chirp mode
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].SampleRate
                      = m_chirpConfig.FeldsparSampleRate_Hz;
                    config.ReceiverChannelConfigArray[(int)ReceiverChannelIndexes.RecChanTwo].
                        AuxiliaryMuxConnection = AuxiliaryMuxConnections.FromFeldB_ToExt1;
                    config.SynchUpReceiver = true;
                    retVal = m_T2Receiver.PreSetupReceiver();

                    // Only this final setup's result is kept; the PreSetupReceiver result just
                    // before it is overwritten.
                    retVal = m_T2Receiver.SetupReceiver(config);
                }
                else
                {
                    // The usual single setup with receiver synchronization requested.
                    config.SynchUpReceiver = true;  
                    retVal = m_T2Receiver.SetupReceiver(config);
                }
            }

            // The route latches are written only after a successful receiver setup, and each one
            // only if it is bound.
            if (retVal)
            {
                // Zero out the capture
                if ((ml_CaptureMemorySelect != null) &&
                    (ml_CaptureMemorySelect.Bound))
                {
                    ml_CaptureMemorySelect.Set(0);
                }

                // Setup the main route
                if ((ml_DifSourceSelect != null) &&
                    (ml_DifSourceSelect.Bound))
                {
                    // The DIF source is set to 2 after receiver setup, which replaces the 0
                    // written during the chirp two-step setup.
                    ml_DifSourceSelect.Set(2);
                }
                // The FIFO reset is pulsed here only without chirp, because LateConfigure pulses
                // it for chirp. Like there, it runs for single captures and the first continuous
                // segment.
                if ((ml_DifFifoReset != null) && (ml_DifFifoReset.Bound) && (!m_chirpConfig.UseChirpFilter))
                {
                    if (m_Config.ContinuousCapture == false || m_Config.IsFirstAcquisition == true)
                    {
                        ml_DifFifoReset.Set(1);
                        ml_DifFifoReset.Set(0);
                    }
                }

                

               
                if ((ml_ReconSourceSelect != null) &&
                    (ml_ReconSourceSelect.Bound))
                {
                    // The recon source select is set to 3 as the last latch write.
                    ml_ReconSourceSelect.Set(3);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns 256 complex taps as 512 interleaved doubles read from a text file. The file is
        /// parsed again only when its last write time differs from the one remembered.
        /// </summary>
        private double[] GetFilterTaps()
        {
            // LastWriteTime of a file that does not exist is a fixed 1601 UTC value instead of an
            // exception, so the check below still runs.
            FileInfo fi = new FileInfo(
				@"\\filehost.example\user\My Documents\MATLAB\Toronado Decimator\CurrentFilter.txt");
            DateTime fileDateTime = fi.LastWriteTime;

            if (m_LastDateTime != fileDateTime)
            {
                StreamReader sr = new StreamReader(
					@"\\filehost.example\user\My Documents\MATLAB\Toronado Decimator\CurrentFilter.txt");
                if (m_FilterTaps == null)
                {
                    // Allocated once at twice tapCount. A later shorter file leaves the earlier
                    // values in the tail.
                    m_FilterTaps = new double[tapCount * 2];
                }
                string data;

                // Reads at most tapCount lines and stops early at end of file.
                for (int i = 0; i < tapCount; i++)
                {
                    data = sr.ReadLine();
                    if (data == null)
                    {
                        break;
                    }
                    // Splits each line at the first space found at index 2 or later. For "1.25
                    // -0.5" the space is at index 4, giving 1.25 and -0.5. A line with no such
                    // space makes Substring throw ArgumentOutOfRangeException.
                    int middleIndex = data.IndexOf(' ', 2);
                    string re = data.Substring(0, middleIndex);
                    string im = data.Substring(middleIndex + 1,
                                    data.Length - middleIndex - 1);
                    // Double.Parse uses the current culture's number format and throws
                    // FormatException on text it cannot parse.
                    m_FilterTaps[i * 2] = Double.Parse(
                        data.Substring(0, middleIndex));
                    m_FilterTaps[i * 2 + 1] = Double.Parse(
                        data.Substring(middleIndex + 1,
                            data.Length - middleIndex - 1));
                }
                // The time is remembered only after a full parse, so a file that fails to parse is
                // read again on the next call.
                m_LastDateTime = fileDateTime;
                sr.Close();
            }
            // Returns the cached array itself, so later reloads change values already handed out.
            return m_FilterTaps;
        }
        #endregion
    }

}
