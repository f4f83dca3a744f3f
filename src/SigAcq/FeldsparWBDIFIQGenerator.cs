/*
 * Runs a wideband baseband IQ acquisition through a receiver, a trigger and a set of compensators,
 * all fetched by name from a HardwareManager. Bind and ReBind fill the hardware fields, and Init
 * registers bandwidth and FFT window capabilities before any acquisition. EarlyConfigure stores
 * the config and result that every later stage reads through IQConfig and IQResult, so it has to
 * run before the configure, align, trigger, retrieval and cleanup overrides. At each stage, a
 * hardbop control subscribed in the config can read or write receiver registers, and during
 * retrieval it can also read captured data, through ProcessHardbopEvent and
 * ProcessHardbopDataEvent.
 */
using System;
using System.Collections;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.IQPairs;
using Agilent.SAPhysics.DeepCapture;
using Agilent.SAPhysics.CapturePlayback;
using Agilent.SAPhysics.RealTimeSA;

namespace HADS.SigAcq
{
    /// <summary>
    /// Holds two kinds of state that the stage overrides share: hardware references set in Bind,
    /// and per-acquisition state (config, result, gain compensation). EarlyConfigure replaces
    /// m_IQConfig and m_IQResult, so the instance keeps only the latest acquisition's config and
    /// result.
    /// </summary>
    public class FeldsparWBDIFIQGenerator : SacqIQGenerator
    {
        protected FeldsparWBDIFReceiver m_FeldsparWBDIFReceiver;
        protected FeldsparWBDIFTrigger m_FeldsparWBDIFTrigger;
        /// <summary>
        /// Receives the bandwidth options registered in Init and supplies the Doubler flag, which
        /// halves the sample-rate and bandwidth limits elsewhere in this class.
        /// </summary>
        protected DifCapabilitiesManagerFeldsparWBDIF m_DifCapabilitiesManager;
        protected HWCapabilitiesContainer m_HWCapabilitiesContainer;
        /// <summary>
        /// Linear gain scale, not dB. FinishTriggerSetup recomputes it before each trigger setup,
        /// and AutoRetrieval passes it to GetData and copies it into the result.
        /// </summary>
        protected double m_RxGainCompensation;
        protected FeldsparWBDIFOverloadDetector m_OverloadDetector;
        protected Aif255DBFSDetector m_DBFSDetector;
        protected T2DigitalIf m_T2DigitalIf;
        private FeldsparWBDIFIfFreqRespCompensator m_feldsparWBDIFIfFreqRespCompensator;
        private FeldsparWBDIFExtendedIfFreqRespCompensator m_feldsparWBDIFExtendedIfFreqRespCompensator;
        private FeldsparWBDIFRfFreqRespCompensator m_feldsparWBDIFRfFreqRespCompensator;
        private FeldsparWBDIFAdcScaleCompensator m_feldsparWBDIFAdcScaleCompensator;
        private WidebandRFtoIFCompensator m_feldsparWBDIFRFtoIFCompensator;
        private DualWidebandRFtoIFCompensator m_feldsparDualWBDIFRFtoIFCompensator;
        private FeldsparChirpIfFreqRespCompensator m_FeldsparWBDIFChirpIfFreqRespCompensator;
        private FeldsparChirpIfFreqRespCompensator m_FeldsparWBDIFDualChirpIfFreqRespCompensator;
        private FeldsparWBDIFUtil m_feldsparWBDIFUtil;
        private HardbopControl m_hardbopControl;
        private AifSignalRoute m_WideBandAifSignalRoute;
        private FeldsparWBDIFDualIQGenerator m_FeldsparWBDIFDualIQGenerator;
        private ReceiverFractionalTrigger m_FeldsparWBDIFFractionalTrigger;
        private SystemDelayCompensator m_SystemDelayCompensator;
        private TriggerOutRouter m_TrigOutRouter;
        /// <summary>
        /// Set by SetConfig from EarlyConfigure and read through the IQConfig property by every
        /// later stage. Several stages write back into it: IfBw, SampleTime, ExtendIfFlatness and
        /// trigger fields.
        /// </summary>
        private SacqIQConfig m_IQConfig;
        private SacqIQResult m_IQResult;

        public FeldsparWBDIFIQGenerator()
            : base()
        {
            // Starts at unity, so a retrieval that runs before FinishTriggerSetup scales data by
            // 1.0.
            m_RxGainCompensation = 1.0;
        }

        public override DeepCaptureInfo CurrentCaptureInfo
        {
            get
            {
                // Returns null until Bind or ReBind has found a receiver under the name
                // "FeldsparWBDIFReceiver".
                if (m_FeldsparWBDIFReceiver != null)
                {
                    return m_FeldsparWBDIFReceiver.CurrentCaptureInfo;
                }
                else
                {
                    return null;
                }
            }
        }

        public override SacqBaseConfig CurrentConfig
        {
            // Goes through the virtual IQConfig property rather than the field, so a subclass that
            // overrides IQConfig also changes what CurrentConfig reports.
            get { return IQConfig;  }
        }

        public override SacqBaseResult CurrentResult
        {
            get { return IQResult; }
        }

        /// <summary>
        /// Virtual so derived generators can supply their own config; every stage in this class
        /// reads the config through this property.
        /// </summary>
        protected virtual SacqIQConfig IQConfig
        {
            get { return m_IQConfig; }
        }

        protected virtual SacqIQResult IQResult
        {
            get { return m_IQResult; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Base binding runs first. ReBind then fetches the receiver, trigger, trigger-out
            // router, fractional trigger and util objects, and the lines below fetch the rest.
            base.Bind(hwMgr);

            ReBind(hwMgr);

            //Look up other hardware objects
            m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            // Each lookup uses as, so a name that is absent, or registered with another type,
            // leaves the field null. Later methods test some of these fields for null and call
            // others directly.
            m_OverloadDetector = hwMgr.GetHardware("FeldsparWBDIFOverloadDetector") as FeldsparWBDIFOverloadDetector;
            m_feldsparWBDIFIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFIfFreqRespCompensator") as FeldsparWBDIFIfFreqRespCompensator;
            m_feldsparWBDIFExtendedIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFExtendedIfFreqRespCompensator") as FeldsparWBDIFExtendedIfFreqRespCompensator;
            m_feldsparWBDIFRfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFRfFreqRespCompensator") as FeldsparWBDIFRfFreqRespCompensator;
            m_feldsparWBDIFRFtoIFCompensator = hwMgr.GetHardware("FeldsparWDIFRFtoIFCompensator") as WidebandRFtoIFCompensator;
            m_feldsparDualWBDIFRFtoIFCompensator = hwMgr.GetHardware("FeldsparDualWDIFRFtoIFCompensator") as DualWidebandRFtoIFCompensator;
            m_feldsparWBDIFAdcScaleCompensator = hwMgr.GetHardware("FeldsparWBDIFAdcScaleCompensator") as FeldsparWBDIFAdcScaleCompensator;
            m_FeldsparWBDIFChirpIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFChirpIfFreqRespCompensator") as FeldsparChirpIfFreqRespCompensator;
            m_FeldsparWBDIFDualChirpIfFreqRespCompensator = hwMgr.GetHardware("FeldsparDualWBDIFChirpIfFreqRespCompensator") as FeldsparChirpIfFreqRespCompensator;
            m_SystemDelayCompensator = hwMgr.GetHardware("SystemDelayCompensator") as SystemDelayCompensator;
            m_hardbopControl = hwMgr.GetHardware("FeldsparWBDIFHardbopControl") as HardbopControl;

            m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerFeldsparWBDIF") as DifCapabilitiesManagerFeldsparWBDIF;
            m_WideBandAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
            m_DBFSDetector = hwMgr.GetHardware("Aif255DBFSDetector") as Aif255DBFSDetector;
            m_T2DigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as T2DigitalIf;
            m_FeldsparWBDIFDualIQGenerator = hwMgr.GetHardware("WBDIFDualIQGenerator") as FeldsparWBDIFDualIQGenerator;
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            // Refreshes only the receiver-side objects; the compensators and capability objects
            // found in Bind keep their references.
            m_FeldsparWBDIFReceiver = hwMgr.GetHardware("FeldsparWBDIFReceiver") as FeldsparWBDIFReceiver;
            m_FeldsparWBDIFTrigger = hwMgr.GetHardware("FeldsparWBDIFTrigger") as FeldsparWBDIFTrigger;
            m_TrigOutRouter = hwMgr.GetHardware("FeldsparWBDIFTriggerOutRouter") as TriggerOutRouter;
            m_FeldsparWBDIFFractionalTrigger = hwMgr.GetHardware("WBDIFFractionalTrigger") as ReceiverFractionalTrigger;
            m_feldsparWBDIFUtil = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;
            // Reports false on every call, whichever lookups succeeded.
            return false;
        }

        /// <summary>
        /// Needs Bind to have run first, since it uses the capabilities manager, receiver and
        /// RF-to-IF compensator found there.
        /// </summary>
        public override void Init()
        {
            //Update supported capabilities
            if (m_WideBandAifSignalRoute is Aif140SignalRoute)
            {
                // When a chirp IF compensator is bound, the 140 route advertises the B160 option
                // and sets the calibration and receiver flat bandwidth to 160 MHz. The RF-to-IF
                // compensator stays at 140 MHz in both branches.
                if (m_FeldsparWBDIFChirpIfFreqRespCompensator != null) //WBDIF upgrade for correctly supporting chirp cal
                {
                    m_DifCapabilitiesManager.AddSupportedRequest("WBDIF",
                                                                 IFTypes.BasebandIQ,
                                                                 DifCapabilitiesManager.BandwidthOptions.B160,
                                                                 "IQPairs");
                    WbdifCalibration calibration = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Calibration as WbdifCalibration;
                    calibration.SetFlatBw(160000000);
                    m_FeldsparWBDIFReceiver.ReceiverApi.FlatBandwidth = 160e6;
                    m_feldsparWBDIFRFtoIFCompensator.FlatBandwidth = 140e6;
                }
                else
                {
                    // Without the chirp compensator, the capability, the receiver and the RF-to-IF
                    // compensator all use 140 MHz.
                    m_DifCapabilitiesManager.AddSupportedRequest("WBDIF",
                                                                 IFTypes.BasebandIQ,
                                                                 DifCapabilitiesManager.BandwidthOptions.B140,
                                                                 "IQPairs");
                    m_FeldsparWBDIFReceiver.ReceiverApi.FlatBandwidth = 140e6;
                    m_feldsparWBDIFRFtoIFCompensator.FlatBandwidth = 140e6;
                }
            }
            else if (m_WideBandAifSignalRoute is Aif255SignalRoute)
            {
                // The 255 route uses 255 MHz for the capability, the receiver and the RF-to-IF
                // compensator. A dual compensator, when bound, gets twice that, 510 MHz.
                m_DifCapabilitiesManager.AddSupportedRequest("WBDIF",
                                                             IFTypes.BasebandIQ,
                                                             DifCapabilitiesManager.BandwidthOptions.B255,
                                                             "IQPairs");
                m_FeldsparWBDIFReceiver.ReceiverApi.FlatBandwidth = 255e6;
                m_feldsparWBDIFRFtoIFCompensator.FlatBandwidth = 255e6;

                if (m_feldsparDualWBDIFRFtoIFCompensator != null) //WBDIF upgrade for correctly supporting chirp cal
                {
                    m_feldsparDualWBDIFRFtoIFCompensator.FlatBandwidth = 510e6;
                }
            }
            else
            {
                // Any other route type ends initialization here with no capabilities or FFT
                // windows registered. This includes a null route from a failed lookup, because is
                // returns false for null.
                throw new Exception("FeldsparWBDIFIQGenerator::Init() - Wide band analog IF not currently supported");
            }

            // Register the FMT window info when strafe or deep1 or both installed
            PathModelOptions _options = PathModelOptions.Instance;
            // FFT window capabilities are registered only when at least one of the two options is
            // installed and the receiver chain down to its inner ReceiverApi exists. Otherwise
            // Init ends without registering any.
            bool bStrafeInstalled = _options.IsOption("FT1") ? true : false; // Strafe fast tunable
            bool bDeep1Installed = _options.IsOption("FT2") ? true : false; // Deep1 fast tunable
            if ((bStrafeInstalled == true) || (bDeep1Installed == true))
            {
                if (this.m_FeldsparWBDIFReceiver != null)
                {
                    if (this.m_FeldsparWBDIFReceiver.ReceiverApi != null)
                    {
                        if (this.m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi != null)
                        {
                            // Starts at double.MinValue so the first container's rate always
                            // replaces it. With no BasebandIQ containers the value stays
                            // double.MinValue and is passed on as is.
                            double dMaxSampleRate = double.MinValue;

                            DifCapabilitiesContainer[] difCapabilitiesContainer = this.m_HWCapabilitiesContainer.GetAllDifsByType(IFTypes.BasebandIQ);
                            for (int i = 0; i < difCapabilitiesContainer.Length; i++)
                            {
                                if (dMaxSampleRate < difCapabilitiesContainer[i].MaxSampleRate)
                                {
                                    dMaxSampleRate = difCapabilitiesContainer[i].MaxSampleRate;
                                }
                            }
                            
                            double maxSampleRate = dMaxSampleRate;

                            // With the doubler on, the first registration uses half the highest
                            // rate; for example 400e6 becomes 200e6. The dual-path registration
                            // below still uses the full 400e6.
                            if (m_DifCapabilitiesManager.Doubler)
                                maxSampleRate = maxSampleRate / 2;

                            // A minimum length of 0 registers, for every window type, every
                            // reported window length above zero.
                            AddFMTFFTWindowInfoToHWCapability(maxSampleRate, 0);

                            // 510 MHz
                            if (m_feldsparDualWBDIFRFtoIFCompensator != null)
                                AddFMTFFTWindowInfoToHWCapability(dMaxSampleRate, 64);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only IQ and chirp-cal alignment requests on a baseband IQ IF; every other
        /// combination returns false.
        /// </summary>
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            if ( (config.SacqReqType == SacqReqTypes.IQAcq && config.IFType == IFTypes.BasebandIQ) || // Do capability check only for IQ and CHIRP acquisitions on WBDIF
                (config.SacqReqType == SacqReqTypes.ChirpCalAlignmentAcq && config.IFType == IFTypes.BasebandIQ) )
            {
                // Without the dual generator, any matching request is accepted with no bandwidth
                // check.
                if (m_FeldsparWBDIFDualIQGenerator != null) // WBDIF upgrade for correctly supporting chirp cal
                {
                    // Direct cast, so a config that is not a SacqIQConfig throws
                    // InvalidCastException here.
                    SacqIQConfig iqconfig = (SacqIQConfig)config;
                    if(iqconfig == null)
                        return false;

                    // The capability container is chosen by IF type and by the config's
                    // extended-flatness flag, so the limit depends on whether extended flatness
                    // was requested.
                    DifCapabilitiesContainer difCapabilitiesContainer = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.BasebandIQ, iqconfig.ExtendIfFlatness));
                    double maxIFBw = difCapabilitiesContainer.MaxIFBw;

                    // With the doubler on, the limit is halved. For example, a MaxIFBw of 510e6
                    // gives 255e6, and a requested IfBw of 300e6 is then rejected.
                    if (m_DifCapabilitiesManager.Doubler)
                        maxIFBw = maxIFBw / 2;

                    if (config.SacqReqType == SacqReqTypes.IQAcq || config.SacqReqType == SacqReqTypes.ChirpCalAlignmentAcq)
                    {
                        // check to see if the configured IF Bw is within the supported range
                        if (config.IfBw > maxIFBw)
                            return false;
                    }
                }
                // Reached for matching requests that either passed the bandwidth check or skipped
                // it.
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Fills the result with the IF bandwidth, type and decimation the acquisition would get.
        /// It also writes the limited bandwidth and sample time back into the config before asking
        /// the receiver for its own preview, applying the same limits SetupReceiver applies later.
        /// </summary>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            SacqIQResult iqresult = (SacqIQResult)result;
            SacqIQConfig iqconfig = (SacqIQConfig)config;

            SacqChirpCalConfig chirpCalConfig = null;
            // The as test separates the two cases: chirp-cal configs use their aligned bandwidth
            // as is, while plain IQ configs go through LimitIFBw.
            chirpCalConfig = config as SacqChirpCalConfig;              //Check if we have a chirp cal config object

            if (chirpCalConfig != null)
                iqresult.ActualIFBW = chirpCalConfig.AlignedIFBW;
            else
                iqresult.ActualIFBW = LimitIFBw(config.IfBw,iqconfig.ExtendIfFlatness); 

            iqresult.ActualIFType = IFTypes.BasebandIQ;
            iqresult.ActualVideoDecimation = 1;

            // Update the configured IF BW
            iqconfig.IfBw = iqresult.ActualIFBW;
            // The config is updated before the receiver preview so that the receiver sees the
            // limited bandwidth and sample time, not the requested ones.
            iqconfig.SampleTime = LimitSampleTime(iqconfig.SampleTime,iqconfig.ExtendIfFlatness);

            m_FeldsparWBDIFReceiver.PreviewSetupReceiver(iqconfig, iqresult);

            return true;
        }

        public override bool ValidHardware
        {
            get 
            { 
                // True only when both receiver and trigger were bound and each reports valid
                // hardware. The null tests come first, so && never calls ValidHardware on a null.
                return (m_FeldsparWBDIFReceiver != null) &&
                       (m_FeldsparWBDIFTrigger != null) &&
                       (m_FeldsparWBDIFReceiver.ValidHardware) &&
                       (m_FeldsparWBDIFTrigger.ValidHardware);
            }
        }

        /// <summary>
        /// Stores config and result for all later stages, clears any armed trigger, restores the
        /// hardbop state and raises the BeforeAnything event.
        /// </summary>
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            // Helper function for setting up the captureInfo capability of IQ generator
            bool success = true;

            try
            {
                // SetConfig and SetResult cast to the IQ types. A mismatch throws
                // InvalidCastException, which is caught so that only the return value reports it.
                SetConfig(config);
                SetResult(result);
            }
            catch (InvalidCastException)
            {
                // The remaining steps run whether or not the casts succeeded.
                success = false;
            }

            // NOTE: we don't need the generator to load any state related to IFConfig, R2Config, RFConfig, or
            //       even IQConfig's FE Gain - those are all taken care of by the wide band path setup.  We need
            //       to load other settings from IQConfig.

            // reset the trigger in case it is armed
            if (m_FeldsparWBDIFTrigger != null)
                m_FeldsparWBDIFTrigger.ShutdownTrigger(IQConfig.TriggerConfig);

            // restore the Hardbop state
            m_hardbopControl.RestoreState(this.m_FeldsparWBDIFReceiver.ReceiverApi);

            // execute requested Hardbop operations
            if ((IQConfig.HardbopControl != null) &&
                (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.BeforeAnything)))
            {
                // Raised after the hardbop state is restored, so the subscriber starts from that
                // restored state.
                this.ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.BeforeAnything);
            }


            return success;
        }

        /// <summary>
        /// Returns false without further work when no receiver is bound or its setup fails.
        /// Otherwise it fills the result's sample period and IF fields and configures timing and
        /// the pulse stretcher.
        /// </summary>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            if (m_FeldsparWBDIFReceiver == null)
                return false;

            // SetupReceiver limits IfBw and SampleTime in the config before the receiver is set
            // up, so the values copied into the result below are the limited ones.
            if (!SetupReceiver(abortHandler))
                return false;

            // Sets the shared RBW settling time to zero for this acquisition.
            HadsHardwareSettling.Instance.RBWSettlingTimeSec = 0.0;
            m_T2DigitalIf.CurrentAcquisitionType = IQConfig.SacqReqType;

            // execute requested Hardbop operations
            if ((IQConfig.HardbopControl != null) &&
                (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.BeforeFrequencyTrackingMode)))
            {
                this.ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.BeforeFrequencyTrackingMode);
            }

            // The sample period is the reciprocal of the receiver's rate for index 0; for example,
            // 200e6 samples per second gives 5 ns.
            IQResult.ActualSamplePeriod = 1.0 / m_FeldsparWBDIFReceiver.ReceiverApi.GetSampleRate(0);
            IQResult.ActualIFBW = IQConfig.IfBw;
            IQResult.ActualIFType = IFTypes.BasebandIQ;

            if (IQConfig.TriggerConfig.TriggerType == TriggerSource.SacqFrame) // configure timing generator only for SACQ
            {
                // Timing is configured only for the SacqFrame trigger type; other trigger types
                // leave the trigger's timing untouched here.
                ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();
                timingConfig.CompLeadDelay = (uint)IQConfig.CompLeadDelayForChirp;
                timingConfig.CompLagDelay = (uint)IQConfig.CompLagDelayForChirp;
                // Sweep length in sample-clock ticks is capture duration times clock rate, plus
                // 30. For instance, 1000 points at 5 ns is 5 µs, which at a 400e6 clock is 2000
                // ticks and a length of 2030. The cast to ulong drops any fractional tick.
                timingConfig.SweepLength = (ulong)(IQConfig.AcquisitionPoints * IQResult.ActualSamplePeriod * ToronadoDigitalIf.SampleClockRate) + (ulong)30;
                m_FeldsparWBDIFTrigger.SetupTiming(timingConfig);
            }

            if (m_FeldsparWBDIFFractionalTrigger != null)
            {
                // Turned on for the measurement here and turned off again in AutoRetrieval, after
                // the fractional trigger values have been read.
                m_FeldsparWBDIFFractionalTrigger.SetupPulseStretcherForMeas(true);
            }

            return true;
        }

        /// <summary>
        /// Applies RF, then IF, frequency-response compensation and raises
        /// AfterFrequencyTrackingMode. It reads IQConfig and IQResult, so EarlyConfigure must have
        /// run first.
        /// </summary>
        public override bool PreAlign(AbortHandler abortHandler)
        {
            // do the RF frequency compensation
            m_feldsparWBDIFRfFreqRespCompensator.DoFreqRespCompensation();

            // depending on option, do either standard or extended IF amplitude compensation
            if (m_feldsparWBDIFExtendedIfFreqRespCompensator != null)
            {
                // The extended compensator is used when it is enabled or the config asked for
                // extended flatness. In either branch, the compensator not used has its
                // CurrentState set to -1.
                if (m_feldsparWBDIFExtendedIfFreqRespCompensator.Enabled || IQConfig.ExtendIfFlatness)
                {
                    // on M9362A, we allow extended IF flatness for CHIRP applications
                    m_feldsparWBDIFExtendedIfFreqRespCompensator.DoFreqRespCompensation(false);
                    m_feldsparWBDIFIfFreqRespCompensator.CurrentState = -1;
                    IQResult.IFFlatnessExtended = true;
                    // Writing true back keeps the config in line with the result flag set just
                    // above, so later stages also see extended flatness.
                    IQConfig.ExtendIfFlatness = true; //Reset desired flatness in case user tried to cal in non chirp mode
                }
                else
                {
                    // Calls the standard compensator without a null test, so whenever the extended
                    // compensator is bound, the standard one has to be bound too.
                    m_feldsparWBDIFIfFreqRespCompensator.DoFreqRespCompensation(false);
                    m_feldsparWBDIFExtendedIfFreqRespCompensator.CurrentState = -1;
                    IQResult.IFFlatnessExtended = false;
                }
            }
            else if (m_feldsparWBDIFIfFreqRespCompensator != null)
            {
                // Only one of the three IF compensation paths runs. The chirp compensator is used
                // only when neither the standard nor the extended one is bound.
                m_feldsparWBDIFIfFreqRespCompensator.DoFreqRespCompensation(false);
            }
            else if (m_FeldsparWBDIFChirpIfFreqRespCompensator != null)
            {
                m_FeldsparWBDIFChirpIfFreqRespCompensator.DoFreqRespCompensation();
            }

            if (m_FeldsparWBDIFDualChirpIfFreqRespCompensator != null) //WBDIF upgrade for correctly supporting chirp cal has separate cal for dual channel 160 MHz filter
            {
                // The dual chirp compensator is not applied here; only its CurrentState is set to
                // -1.
                m_FeldsparWBDIFDualChirpIfFreqRespCompensator.CurrentState = -1;
            }

            // execute requested Hardbop operations
            if ((IQConfig.HardbopControl != null) &&
                (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.AfterFrequencyTrackingMode)))
            {
                this.ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.AfterFrequencyTrackingMode);
            }

            return true;
        }

        /// <summary>
        /// Starts from a trigger-config failure code. A missing config or trigger, or a failed
        /// trigger setup, therefore returns that code without starting the receiver.
        /// </summary>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE ret = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;

            int iTraceNumber = 0;

            if (IQConfig != null && m_FeldsparWBDIFTrigger != null)
            {
                // Runs before the trigger setup because it computes the gain compensation and
                // fills the latency, level and mode fields of TriggerConfig that SetupTrigger then
                // uses.
                FinishTriggerSetup(abortHandler);

                if (m_FeldsparWBDIFTrigger.SetupTrigger(IQConfig.TriggerConfig, iTraceNumber, abortHandler))
                {
                    // execute requested Hardbop operations
                    if ((IQConfig.HardbopControl != null) &&
                        (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.BeforeReceiverStart)))
                    {
                        this.ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.BeforeReceiverStart);
                    }

                    // The receiver starts only after the trigger is set up and BeforeReceiverStart
                    // has been handled; the method returns StartReceiver's code.
                    ret = StartReceiver(abortHandler);
                }
            }

            return ret;
        }

        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            int iTraceNumber = 0;
            // Arms trace 0, using the trigger and IQConfig without null tests.
            if (m_FeldsparWBDIFTrigger.ArmTrigger(IQConfig.TriggerConfig, iTraceNumber, abortHandler))
            {
                // execute requested Hardbop operations
                if ((IQConfig.HardbopControl != null) &&
                    (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.AfterTriggerArmed)))
                {
                    this.ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.AfterTriggerArmed);
                }

                // AfterTriggerArmed is raised only on success; a failed arm returns the failure
                // code with no event.
                return SacqReturnCODE.sacqReturnOK;
            }
            else
            {
                return SacqReturnCODE.sacqReturnFAILURE;
            }
        }

        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            int iTraceNumber = 0;
            // The verify code is returned unchanged, and the hardbop event below runs for any
            // code, not only success.
            SacqReturnCODE ret = m_FeldsparWBDIFTrigger.VerifyTrigger(IQConfig.TriggerConfig, iTraceNumber, abortHandler);

            // execute requested Hardbop operations
            if ((IQConfig.HardbopControl != null) &&
                (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.AfterTriggerVerified)))
            {
                this.ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.AfterTriggerVerified);
            }

            //Get DBFS here before measuring since it can alter the signal path. Ideally we would get this in PostAcquire instead.
            double dbfs = 0.0;
            if (m_DBFSDetector != null)
                dbfs = m_DBFSDetector.DBFS;

            if (ret == SacqReturnCODE.sacqReturnOK)
            {
                // The trigger-out router is told that measuring started only when verification
                // returns OK; AutoRetrieval later tells it measuring stopped.
                if (m_TrigOutRouter != null)
                    m_TrigOutRouter.MeasuringStarted();
            }

            return ret;
        }

        /// <summary>
        /// Transfers trace 0 into IQResult, scaled by the gain compensation from
        /// FinishTriggerSetup, and fills the trigger timing corrections. If config, result or
        /// receiver is missing, it skips the transfer and returns true.
        /// </summary>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool goodData = true;
            if (IQConfig != null && IQResult != null && m_FeldsparWBDIFReceiver != null)
            {

                // execute requested Hardbop operations
                if ((IQConfig.HardbopControl != null) &&
                    (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.BeforeTransferData)))
                {
                    // BeforeTransferData goes through the data variant, which can read captured
                    // samples into the hardbop buffer before GetData runs.
                    this.ProcessHardbopDataEvent(abortHandler);
                }

                // Get data
                int iTraceNumber = 0;

                // GetData's flag becomes the return value, so a false here reaches the caller even
                // though the result fields below are still filled.
                goodData = m_FeldsparWBDIFReceiver.GetData(iTraceNumber, IQResult, m_RxGainCompensation, abortHandler);

                if (m_TrigOutRouter != null)
                    m_TrigOutRouter.MeasuringStopped();

                IQResult.ReceiverGainCompensation = m_RxGainCompensation;
                IQResult.ActualIFBW = IQConfig.IfBw;
                IQResult.ActualIFType = IQConfig.IFType;
                // Both timing fields are zeroed first, so values from an earlier acquisition do
                // not remain when the trigger or the fractional trigger is not bound.
                IQResult.TriggerDelayRemainderInSecs = 0.0;
                IQResult.TriggerInterpTimeInSecs = 0.0;

                if (m_FeldsparWBDIFTrigger != null)
                    IQResult.TriggerDelayRemainderInSecs = m_FeldsparWBDIFTrigger.GetTriggerDelayRemainderInSecs(iTraceNumber);

                if (m_FeldsparWBDIFFractionalTrigger != null)
                {
                    // The alignment ratio is multiplied by the sample period to give seconds, and
                    // both it and the stretcher delay are subtracted. For example, a ratio of 0.25
                    // at 5 ns is 1.25 ns; with a 2 ns stretcher delay, TriggerInterpTimeInSecs
                    // ends at -3.25 ns.
                    double deltaAPInSec = m_FeldsparWBDIFFractionalTrigger.GetTriggerAlignmentRatioForDecimatedClocks(iTraceNumber)*IQResult.ActualSamplePeriod;
                    IQResult.TriggerInterpTimeInSecs -= deltaAPInSec;

                    double stretcherDelayInSec = m_FeldsparWBDIFFractionalTrigger.GetPulseStretcherTriggerDelay();
                    IQResult.TriggerInterpTimeInSecs -= stretcherDelayInSec;
                   
                    // Turns the pulse stretcher off after its delay has been read, undoing the
                    // setup from LateConfigure.
                    m_FeldsparWBDIFFractionalTrigger.SetupPulseStretcherForMeas(false);
                }
            }

            // execute requested Hardbop operations
            if ((IQConfig.HardbopControl != null) &&
                (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.AfterAcquisitionStopped)))
            {
                this.ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.AfterAcquisitionStopped);
            }

            return goodData;
        }

        /// <summary>
        /// Stops the receiver and shuts down the trigger only for captures that are not deep
        /// captures; the capture cleanup runs in both cases.
        /// </summary>
        public override bool DoneWithHw()
        {
            // stop data acquisition
            if (m_FeldsparWBDIFReceiver != null)
            {
                // If this is a deep capture, then we do not wish to stop
                // the acquisition, we are simply suspending it until the
                // reader restarts the deep capture.
                if (!IQConfig.DeepCapture)
                    m_FeldsparWBDIFReceiver.Stop();

                // regardless, we need to do a simple clean up of the capture
                m_FeldsparWBDIFReceiver.CleanUpAcquisition();
            }

            // trigger: remove from trigger in/out buses
            if (m_FeldsparWBDIFTrigger != null)
            {
                // If this is a deep capture, then we do not wish to cleanup
                // the capture because doing so will clobber the trigger setup.
                if (!IQConfig.DeepCapture)
                    m_FeldsparWBDIFTrigger.ShutdownTrigger(IQConfig.TriggerConfig);
            }
            // execute requested Hardbop operations
            if ((IQConfig.HardbopControl != null) &&
                (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.AfterAllDone)))
            {
                this.ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.AfterAllDone);
            }

            return true;
        }

        /// <summary>
        /// Reports ADC over-range from the result to the overload detector and copies the
        /// detector's DBFS into the result. Each step is skipped when its object was not bound.
        /// </summary>
        public override bool PostAcquire()
        {
            // report adc over-range status to overload detector
            if (m_OverloadDetector != null)
            {
                m_OverloadDetector.ReportAdcOverloadStatus(IQResult.ADCOverRange);
            }

            // Fill in DBFS
            if (m_DBFSDetector != null)
            {
                IQResult.DBFS = m_DBFSDetector.DBFS;

            }
            // execute requested Hardbop operations
            if ((IQConfig.HardbopControl != null) &&
                (IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.AfterDataProcessed)))
            {
                this.ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.AfterDataProcessed);
            }

            return true;
        }

        /// <summary>
        /// A zero-length request returns before the receiver is touched.
        /// </summary>
        public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
        {
            if (settings.Length == 0)
                return;

            // Passes true as the last argument, whereas the hardbop data read passes false.
            this.m_FeldsparWBDIFReceiver.ReadData(settings, results, true);
        }

        /// <summary>
        /// Throws InvalidCastException for a config that is not a SacqIQConfig; EarlyConfigure
        /// catches it.
        /// </summary>
        protected virtual void SetConfig(SacqBaseConfig configIn)
        {
            m_IQConfig = (SacqIQConfig)configIn;
        }

        protected virtual void SetResult(SacqBaseResult resultIn)
        {
            m_IQResult = (SacqIQResult)resultIn;
        }

        /// <summary>
        /// Limits IfBw and SampleTime in the config the same way PreviewSetupData does, then
        /// returns the receiver's own setup result.
        /// </summary>
        protected virtual bool SetupReceiver(AbortHandler abortHandler)
        {
            // Cal filter auto scaling is set on every setup, replacing whatever the caller put in
            // the config.
            IQConfig.CalFilterAutoScaling = true;

            // If the extended IF flatness compensator is enabled, we also want to extend the IF max flatness.
            if (m_feldsparWBDIFExtendedIfFreqRespCompensator != null && m_feldsparWBDIFExtendedIfFreqRespCompensator.Enabled == true)
            {
                // An enabled extended compensator forces extended flatness even when the caller
                // did not ask for it. This also changes which capability container LimitIFBw and
                // LimitSampleTime use below.
                IQConfig.ExtendIfFlatness = true;
            }

            SacqChirpCalConfig chirpCalConfig = null;
            chirpCalConfig = IQConfig as SacqChirpCalConfig;              //Check if we have a chirp cal config object

            if (chirpCalConfig != null)
                IQConfig.IfBw = chirpCalConfig.AlignedIFBW;             //Chirp cal alignment is a special case where we have to force the IFBW to be the needed bw for CHIRP
            else
                IQConfig.IfBw = LimitIFBw(IQConfig.IfBw, IQConfig.ExtendIfFlatness);
            // Sample time is limited after the bandwidth, using the same flatness flag.
            IQConfig.SampleTime = LimitSampleTime(IQConfig.SampleTime, IQConfig.ExtendIfFlatness);

            return m_FeldsparWBDIFReceiver.SetupReceiver(IQConfig);
        }

        /// <summary>
        /// Computes the gain compensation and fills TriggerConfig fields in place, so the trigger
        /// set up afterwards sees them. The DigitalIfSync branch also programs FMT bin offsets on
        /// the receiver.
        /// </summary>
        protected virtual void FinishTriggerSetup(AbortHandler abortHandler)
        {
            // compute the receiver gain compensation based on ADC scaling, frontend gain, and flatness alignment
            m_RxGainCompensation = this.ComputeReceiverGainCompensation(IQConfig);

            // Local copy used only to look up the trigger latency; TriggerConfig.TriggerType
            // itself is left unchanged.
            TriggerSource triggerSource = IQConfig.TriggerConfig.TriggerType;

            // for these sync-type spectify explicitly the correct protocol (because 'SyncSource' is ambiguous)
            if (triggerSource == TriggerSource.SacqFrameSync || triggerSource == TriggerSource.SacqFramePairedSync)
            {
                // Frame-sync modes map to explicit sync sources, and None maps back to plain
                // SacqFrame. Any unlisted mode keeps the frame-sync source.
                switch (IQConfig.TriggerConfig.FrameSyncMode) 
                {
                case PeriodTrigSyncSource.CW:
                    triggerSource = TriggerSource.SyncCW;
                    break;
                case PeriodTrigSyncSource.ECL:
                    triggerSource = TriggerSource.SyncECL;
                    break;
                case PeriodTrigSyncSource.LVDS:
                    triggerSource = TriggerSource.SyncLVDS;
                    break;
                case PeriodTrigSyncSource.PXIStar:
                    triggerSource = TriggerSource.PXIStar;
                    break;
                case PeriodTrigSyncSource.TTL:
                    triggerSource = TriggerSource.SyncTTL;
                    break;
                case PeriodTrigSyncSource.None:
                    triggerSource = TriggerSource.SacqFrame;
                    break;  
                default:
                    break;                                  
                }
            } // end handle special frame sync types

            // Make sure sweep params are properly set
            IQConfig.TriggerConfig.PairedSync = false;
            // Paired sync off and immediate mode are forced on every call, whatever the caller
            // set.
            IQConfig.TriggerConfig.TriggerMode = TriggerModeEnum.Immediate;

            // Latency is looked up with the mapped source; for example, SyncTTL rather than
            // SacqFrameSync when the frame sync mode is TTL.
            IQConfig.TriggerConfig.TriggerLatencyAdjust = m_SystemDelayCompensator.GetIQTriggerLatency(IQConfig.IFType, triggerSource);

            // Compute level compensation
            IQConfig.TriggerConfig.ReceiverALevelCompensation = m_RxGainCompensation;

            // FMT setup runs only for a DigitalIfSync IQ acquisition with the RTSA available.
            // Otherwise no bin offsets are set and no FMT delay is added.
            if (triggerSource == TriggerSource.DigitalIfSync && IQConfig.SacqReqType == SacqReqTypes.IQAcq)
            {
                if (m_FeldsparWBDIFReceiver != null && m_FeldsparWBDIFReceiver.ReceiverApi != null &&
                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi != null && m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.Available)
                {
                    int default_BinInfo = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[0].DisplayedAmplitudeBins;

                    int offsetStartFreqInBins = 0;
                    int offsetNumFreqBins = 0;
                    int offsetAmplStartBin = 0;
                    int offsetNumAmplBins = 0;

                    // Computes frequency and amplitude bin offsets from the IF bandwidth, the
                    // sample rate and the current RTSA window length, writing them into the four
                    // locals, which start at zero.
                    m_FeldsparWBDIFReceiver.GetDisplayFrequencyBins(IQConfig.IfBw, m_FeldsparWBDIFReceiver.ReceiverApi.GetSampleRate(0), m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength, false, ref offsetStartFreqInBins, ref offsetNumFreqBins, ref offsetAmplStartBin, ref offsetNumAmplBins);

                    // The RTSA is given the same gain compensation and returns its own value,
                    // which is passed to the bin offset setup.
                    double rtsaCompensation = m_FeldsparWBDIFReceiver.SetRtsaGainCompensation(m_RxGainCompensation);

                    // Offsets use the user center frequency and amplitude offset from
                    // TriggerConfig. The FMT delay added next is computed from the sample period
                    // that LateConfigure stored in IQResult.
                    m_FeldsparWBDIFReceiver.SetupFMTFrequencyAndAmplitudeBinOffsets(0, offsetAmplStartBin, offsetNumAmplBins, offsetNumFreqBins, IQConfig.TriggerConfig.UserCenterFrequency, 0.0, IQConfig.TriggerConfig.UserAmplitudeOffset, rtsaCompensation, false);

                    // add the fmt data valid fifo delay
                    IQConfig.TriggerConfig.TriggerDelaySec += m_SystemDelayCompensator.GetFMTTriggerDelayCompensation(IQResult.ActualSamplePeriod);
                }
            }
        }

        /// <summary>
        /// Runs one hardbop step in a loop: it loads the receiver state into the control, fills the
        /// read registers, lets the subscriber act, applies the new state and writes the write
        /// registers. It repeats while CallAgain is true. Any exception ends the loop and is
        /// reported as a RUNTIME_CALPATH construction report instead of propagating, so the
        /// acquisition stage continues.
        /// </summary>
        protected void ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType whichEvent)
        {
            try
            {
                // for each pass, process the requested event for this step in the acquisition, looping
                // if necessary.

                do
                {
                    // State is loaded again on each pass, so a repeated pass starts from what the
                    // previous pass applied.
                    m_hardbopControl.SetCurrentState(IQConfig.HardbopControl, m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi);

                    // query any read registers
                    if (IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs != null &&
                        IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs.Count > 0)
                    {
                        // Reads happen before OnHardbopEvent so that the subscriber sees current
                        // register values; writes happen after ApplyNewState.
                        for (int i = 0; i < IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs.Count; i++)
                        {
                            ArrayList aList = IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs;
                            FeldsparHardbopControl.RegisterAddressValueSpec rwsSpec = (FeldsparHardbopControl.RegisterAddressValueSpec)aList[i];
                            if (rwsSpec.RegisterWrite == false)
                            {
                                // read the register value into the pair spec
                                rwsSpec.Value = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.IOPort.ReadRegister(Port.BuildTarget((uint)Port.TargetBlock.Receiver, 0, rwsSpec.Address));

                                // replace the address pair in the collection
                                aList.RemoveAt(i);
                                // Putting the updated spec back at the same index keeps the list's
                                // count and order, so the loop index stays valid.
                                aList.Insert(i, rwsSpec);
                            }
                        }
                    }

                    // Through CallAgain, the subscriber decides whether the whole read, event,
                    // apply and write pass repeats.
                    IQConfig.HardbopControl.OnHardbopEvent(whichEvent);

                    m_hardbopControl.ApplyNewState(IQConfig.HardbopControl, m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi);

                    if (IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs != null &&
                        IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs.Count > 0)
                    {
                        // write any selected registers
                        for (int i = 0; i < IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs.Count; i++)
                        {
                            ArrayList aList = IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs;
                            FeldsparHardbopControl.RegisterAddressValueSpec rwsSpec = (FeldsparHardbopControl.RegisterAddressValueSpec)aList[i];
                            // Only entries marked for writing are sent, each to the receiver
                            // target block at the spec's address.
                            if (rwsSpec.RegisterWrite == true)
                            {
                                // write the register value from the pair spec
                                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.IOPort.WriteRegister(Port.BuildTarget((uint)Port.TargetBlock.Receiver, 0, rwsSpec.Address), rwsSpec.Value);
                            }
                        }
                    }
                }
                while (IQConfig.HardbopControl.CallAgain);
            }
            catch (Exception ex)
            {
                HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.RUNTIME_CALPATH, ex.Message);
            }
        }

        /// <summary>
        /// Loads the receiver state once, then loops while CallAgain is true: it optionally reads
        /// captured samples into the control's buffer, raises BeforeTransferData and applies the
        /// new state. Unlike ProcessHardbopEvent, it catches no exceptions and does not touch the
        /// register list.
        /// </summary>
        protected void ProcessHardbopDataEvent(AbortHandler abortHandler)
        {
            m_hardbopControl.SetCurrentState(IQConfig.HardbopControl, m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi);

            do
            {
                // optionally read data and modify
                if (IQConfig.HardbopControl.DataBuffer != null)
                {
                    // Length is half the buffer length because the complex buffer holds two
                    // entries per sample; a 2048-entry buffer reads 1024 samples, starting at
                    // sample 0.
                    CapturePlaybackSettings settings = new CapturePlaybackSettings(IQConfig.HardbopControl.ReadChannel, /// channelA
                                                                                   0,                                /// start sample
                                                                                   IQConfig.HardbopControl.DataBuffer.Length / 2,   /// length
                                                                                   CapturePlaybackDataSourceEnum.LinearMemory, /// data source
                                                                                   1.0,                              /// center frequency
                                                                                   IQConfig.HardbopControl.DataBuffer, /// cmplx data buffer
                                                                                   null,                      /// pivot array
                                                                                   null,                      /// time stamps
                                                                                   null,                      /// RawADC 1
                                                                                   null,                      /// RawADC 2
                                                                                   null,                      /// generator
                                                                                   abortHandler);

                    CapturePlaybackResults results = new CapturePlaybackResults();
                    this.m_FeldsparWBDIFReceiver.ReadData(settings, results, false);

                }

                IQConfig.HardbopControl.OnHardbopEvent(FeldsparHardbopControl.HardbopEventType.BeforeTransferData);

                m_hardbopControl.ApplyNewState(IQConfig.HardbopControl, m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi);
            }
            while (IQConfig.HardbopControl.CallAgain);
        }

        /// <summary>
        /// Clamps only when the container's MaxIFBw is below 140 MHz and also below the request.
        /// For example, a MaxIFBw of 100e6 turns a 120e6 request into 100e6, while with a MaxIFBw
        /// of 160e6 even a 200e6 request passes through unchanged.
        /// </summary>
        protected virtual double LimitIFBw(double bw, bool extendFlatness)
        {
            // limit the bandwidth given the maximum allowed by the hardware
            DifCapabilitiesContainer difCapabilitiesContainer = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.BasebandIQ, extendFlatness));

            // if the flatness is 140 MHz and the maximum bandwidth for DIF is less than this, error in favor of the
            // smaller bandwidth.
            if (difCapabilitiesContainer.MaxIFBw < 140e6 && difCapabilitiesContainer.MaxIFBw < bw)
                bw = difCapabilitiesContainer.MaxIFBw;

            return bw;
        }
      
        // method is used when configure DIF path case that need to reset SampleTime according to ExtendIfFlatness
        protected virtual double LimitSampleTime(double st, bool extendFlatness)
        {            
            // ensure that minSamplePeriod is not greater than that used for 140mhz flat Bw
            DifCapabilitiesContainer difCapabilitiesContainer = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.BasebandIQ, extendFlatness));
            // The test rate is 140 MHz times the receiver's oversample ratio; with a ratio of 1.25
            // that is 175e6.
            double testSampRateContrain = 140e6 * m_FeldsparWBDIFReceiver.OverSampleRatio;
            double minSamplePeriod = 1 / difCapabilitiesContainer.MaxSampleRate;

            // Raised only when the hardware rate is below that test rate and the request is
            // shorter than one hardware period. For example, a MaxSampleRate of 150e6 gives about
            // 6.67 ns, so a 5 ns request becomes 6.67 ns while an 8 ns request stays.
            if (difCapabilitiesContainer.MaxSampleRate < testSampRateContrain && st < minSamplePeriod)
            {
                st = minSamplePeriod;
            }

            return st;
        }

        /// <summary>
        /// Starts the receiver with true and always returns OK; it is virtual so a derived
        /// generator can start the receiver differently.
        /// </summary>
        protected virtual SacqReturnCODE StartReceiver(AbortHandler abortHandler)
        {
            m_FeldsparWBDIFReceiver.Start(true);
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Combines the linear ADC scale with a dB term, which is the negated front-end gain plus
        /// the receiver's flatness video shift, converted with 10^(dB/20). For example, a scale of
        /// 1.0, an FeGain of 10 dB and a shift of 2 give -8 dB, a factor of about 0.398.
        /// </summary>
        private double ComputeReceiverGainCompensation(SacqIQConfig config)
        {
            double iqlevelcomp;

            // scale represents the scaling that was done to the ADC
            if (m_feldsparWBDIFAdcScaleCompensator != null)
            {
                iqlevelcomp = m_feldsparWBDIFAdcScaleCompensator.Scale;
            }
            else
            {
                iqlevelcomp = 1.0;
            }

            // frontend represents the gain state of the bigger data path
            double dbscale = -config.FeGain;

            // account for IF gain shift from thru state
            dbscale += (double)m_FeldsparWBDIFReceiver.ReceiverApi.FlatnessVideoShift;

            // convert back to scale-factor
            iqlevelcomp *= Math.Pow(10.0, dbscale / 20.0);

            return iqlevelcomp;
        }

        /// <summary>
        /// Registers every window type with every length the RTSA reports for it, skipping lengths
        /// that are not above minLength. It changes the RTSA's window and window length as it goes
        /// and leaves them at the last values tried.
        /// </summary>
        private void AddFMTFFTWindowInfoToHWCapability(double maxSampleRate, int minLength)
        {
            FFTWindowType[] windows = (FFTWindowType[])Enum.GetValues(typeof(FFTWindowType));

            for (int iWindow = 0; iWindow < windows.Length; iWindow++)
            {
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.Window = windows[iWindow];

                int[] windowLengths = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLengths;

                for (int j = 0; j < windowLengths.Length; j++)
                {
                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength = windowLengths[j];

                    // The length is read back after being set, so the registered value is whatever
                    // the RTSA kept.
                    int iWindowLength = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength;

                    if(iWindowLength > minLength)
                        m_HWCapabilitiesContainer.AddFmtWindow(windows[iWindow], iWindowLength, maxSampleRate);
                }
            }
        }
    }
}
