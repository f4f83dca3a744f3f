using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.AlignData;

namespace HADS.SigAcq
{
    /// <summary>
    /// FeldsparWBDIFDualIQGenerator
    /// </summary>
    public class FeldsparWBDIFDualIQGenerator : SacqIQGenerator
    {
        #region Member variables

        /// <summary>
        /// This value, in trigger filter delay units, is added to TriggerFilterDelayAdjust only for
        /// IQAcq requests in FinishTriggerSetup. It moves the capture start so the two streams can
        /// be stitched together.
        /// </summary>
        private const int sm_StitchingDelay = -128;
        protected double[] m_RxGainCompensation;
        protected HWCapabilitiesContainer m_HWCapabilitiesContainer;
        protected T2DigitalIf m_T2DigitalIf;
        protected Aif255DBFSDetector m_DBFSDetector;
        protected Aif255NCOControl m_LowNcoControl;
        protected Aif255NCOControl m_HighNcoControl;
        protected FeldsparWBDIFOverloadDetector m_OverloadDetector;
        protected List<FeldsparWBDIFReceiver> m_FeldsparWBDIFReceiver;
        protected FeldsparWBDIFTrigger m_FeldsparWBDIFTrigger;
        protected DifCapabilitiesManagerFeldsparWBDIF m_DifCapabilitiesManager;
        /// <summary>
        /// There is one entry per receiver. ReBind reverses this list so its order matches
        /// m_FeldsparWBDIFReceiver.
        /// </summary>
        private List<ReceiverFractionalTrigger> m_FeldsparWBDIFFractionalTrigger;
        private SystemDelayCompensator m_SystemDelayCompensator;
        private List<TriggerOutRouter> m_TrigOutRouter;
        private FeldsparWBDIFDualIQCompensator m_DualCompensator;
        private FeldsparWBDIFIfFreqRespCompensator m_feldsparWBDIFIfFreqRespCompensator;
        private FeldsparWBDIFExtendedIfFreqRespCompensator m_feldsparWBDIFExtendedIfFreqRespCompensator;
        private FeldsparChirpIfFreqRespCompensator m_FeldsparWBDIFChirpIfFreqRespCompensator;
        private FeldsparChirpIfFreqRespCompensator m_FeldsparWBDIFDualChirpIfFreqRespCompensator;
        private FeldsparWBDIFAdcScaleCompensator m_feldsparWBDIFAdcScaleCompensator;
        private HardbopControl m_hardbopControl;
        private SacqIQConfig m_IQConfig;
        private SacqIQResult m_IQResult;
        private DualDeepCaptureInfo m_CaptureInfo;
        /// <summary>
        /// This is set just after both receivers start. AutoRetrieval uses the time elapsed since
        /// then to count how many times the 32-bit sample counter has wrapped.
        /// </summary>
        private DateTime m_ReceiverStartTime;

        #endregion Member variables

        #region Public properties
        
        /// <summary>
        /// The dual generator needs exactly two receivers and both must report valid hardware. Any
        /// other count is invalid, because the merge indexes receivers 0 and 1 directly.
        /// </summary>
        public override bool ValidHardware
        {
            get 
            {
                if (m_FeldsparWBDIFReceiver != null && m_FeldsparWBDIFReceiver.Count == 2)
                {
                    for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                    {
                        if (!m_FeldsparWBDIFReceiver[i].ValidHardware)
                        {
                            return false;
                        }
                    }
                    return true;
                }

                return false;
            }
        }

        public override DeepCaptureInfo CurrentCaptureInfo
        {
            get 
            {
                if (m_FeldsparWBDIFReceiver != null)
                {
                    for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                    {
                         // This appends to the capture info AutoRetrieval created. Reading the
                         // property twice in one acquisition adds each receiver's info a second
                         // time. ReadData indexes CaptureInfos by receiver number, so the first
                         // two entries must be low then high.
                         m_CaptureInfo.CaptureInfos.Add(m_FeldsparWBDIFReceiver[i].CurrentCaptureInfo);
                    }
                    m_CaptureInfo.Generator = this;
                    m_CaptureInfo.IsDualAcquisition = true;
                    return m_CaptureInfo;
                }
                return null;
            }
        }

        #endregion Public properties

        #region Protected variables

        protected virtual SacqIQConfig IQConfig
        {
            get { return m_IQConfig; }
        }

        protected virtual SacqIQResult IQResult
        {
            get { return m_IQResult; }
        }

        #endregion Protected variables

        #region Public methods

        /// <summary>
        /// Your generator will need to locate any other components that it needs to interact with.
        /// The generator's Binding method is the place where it should go about this task.
        /// The Jade boot configuration (Mojo.exe config files) for Jade hardware classes are like:
        ///     <registerClass name="MyFpga" classname="MyFpgaClass" host="Apc" bindingSequenceNum="540" 
        ///                            bindingName="FeldsparFpga"/>
        ///     <registerClass name="MyDac" classname="MyDacClass" host="Apc" bindingSequenceNum="620" 
        ///                            bindingName="FeldsparDac"/>
        /// 
        /// You should then bind the object within your generator like:
        ///     m_MyFpgaInterface = hwMgr.GetHardware("FeldsparFpga") as MyFpgaClass;
        ///     if (hwMgr.GetHardwareList<GenDouble>().Count > 0)
        ///     {
        ///         foreach(GenDouble registerItem in hwMgr.GetHardwareList<GenDouble>())
        ///         {
        ///             m_RegisterList.Add(registerItem as GenDouble);
        ///         }
        ///     }
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
                base.Bind(hwMgr);
                // ReBind must run before the single-object lookups below. Init and every
                // acquisition step depend on the receiver list it fills.
                ReBind(hwMgr);

                m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
				m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerFeldsparWBDIF") as DifCapabilitiesManagerFeldsparWBDIF;
                m_hardbopControl = hwMgr.GetHardware("FeldsparWBDIFHardbopControl") as HardbopControl;
                m_T2DigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as T2DigitalIf;
                m_SystemDelayCompensator = hwMgr.GetHardware("SystemDelayCompensator") as SystemDelayCompensator;
                m_DBFSDetector = hwMgr.GetHardware("Aif255DBFSDetector") as Aif255DBFSDetector;
                m_OverloadDetector = hwMgr.GetHardware("FeldsparWBDIFOverloadDetector") as FeldsparWBDIFOverloadDetector;
                m_DualCompensator = hwMgr.GetHardware("WBDIFDualIQCompensator") as FeldsparWBDIFDualIQCompensator;
                m_LowNcoControl = hwMgr.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
                m_HighNcoControl = hwMgr.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;
                m_feldsparWBDIFIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFIfFreqRespCompensator") as FeldsparWBDIFIfFreqRespCompensator;
                m_feldsparWBDIFExtendedIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFExtendedIfFreqRespCompensator") as FeldsparWBDIFExtendedIfFreqRespCompensator;
	            m_FeldsparWBDIFChirpIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFChirpIfFreqRespCompensator") as FeldsparChirpIfFreqRespCompensator;
                m_FeldsparWBDIFDualChirpIfFreqRespCompensator = hwMgr.GetHardware("FeldsparDualWBDIFChirpIfFreqRespCompensator") as FeldsparChirpIfFreqRespCompensator;
                m_feldsparWBDIFAdcScaleCompensator = hwMgr.GetHardware("FeldsparWBDIFAdcScaleCompensator") as FeldsparWBDIFAdcScaleCompensator;
        }



        public override bool ReBind(HardwareManager hwMgr)
        {
            m_FeldsparWBDIFReceiver = hwMgr.GetHardwareList<FeldsparWBDIFReceiver>("FeldsparWBDIFReceiver");
            m_FeldsparWBDIFFractionalTrigger = hwMgr.GetHardwareList<ReceiverFractionalTrigger>("WBDIFFractionalTrigger");
            m_TrigOutRouter = hwMgr.GetHardwareList<TriggerOutRouter>("FeldsparWBDIFTriggerOutRouter");
            m_FeldsparWBDIFTrigger = hwMgr.GetHardware("FeldsparWBDIFDualTrigger") as FeldsparWBDIFTrigger;
            // The hardware manager returns these lists in the opposite order. Reversing all three
            // keeps the same index pointing at the same receiver, trigger and router. Index 0 is
            // treated as the low band and 1 as the high band throughout. Calling ReBind again
            // re-fetches the lists, so the reverse is not applied twice to one list.
            m_FeldsparWBDIFReceiver.Reverse();
            m_FeldsparWBDIFFractionalTrigger.Reverse();
            m_TrigOutRouter.Reverse();
            return false;
        }
        
        /// <summary>
        /// Init method; inherited from BaseTestMeasurement.
        /// This method is called during mfg-style test setups as part of
        /// instrument initialization, instrument re-preset, and instrument power state
        /// recovery. You can override this method and make calls to your processing object
        /// or API as needed. This is useful for processing objects that cache data or need to
        /// perform initial state writes prior to first trigger.
        /// Note that you do not need to call this method for a generator that is registered in the mojo.exe 
        /// config file after the DAQ generator. This method is being invoked by a utility in the Jade software
        /// ecosystem that is hard-coded to check only TESTDAQ<n> objects; registration of a TESTDAQ<n> generator
        /// effectively makes this method only for TESTDAQ<n> generators.
        /// </summary>
        public override void Init()
        {
            // There is one compensation slot per receiver. This must run after Bind, or the
            // receiver list is still null. FinishTriggerSetup fills the slots before each trigger.
            m_RxGainCompensation = new double[m_FeldsparWBDIFReceiver.Count];

            m_DifCapabilitiesManager.SetDoubler();
        }

        /// <summary>
        /// Your generator must be able to handle a test request (maybe more than one test request type-- now is time to decide).
        /// If it supports the test request, the generator should return true. It needs to declare uncompromising support for
        /// the config parameters also; this can be difficult since many mfg test requests that HSA supports are valid for 
        /// preselector bypass / high band, where there may not be support. That is a declaration to declare. If there are any
        /// config settings that are incompatible with your generator given the test request type & config, return false. 
        /// This is a relative binary decision to make: if the test request type is acceptable, BUT some parameter in the config
        /// brings your generator to its knees, it's best to return false.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            // Only wideband DIF IQ acquisitions and chirp alignment acquisitions are accepted.
            // Everything else goes to another generator.
            if ((config.SacqReqType == SacqReqTypes.IQAcq && config.IFType == Agilent.Physics.IFTypes.WideBandDif) || 
                (config.SacqReqType == SacqReqTypes.ChirpCalAlignmentAcq && config.IFType == Agilent.Physics.IFTypes.WideBandDif))
                return true;
            return false;
        }


        /// <summary>
        /// The PreviewSetupData method is being eliminated in the future; try to do all the work of computing the result in
        /// PreviewAcquisition. This method must return true/false indicating if the generator thinks it will be able to achieve the requested 
        /// SignalAcq settings. For the mfg test requests, this is where you would compute the user BW, duplicating the process that
        ///  passing a non-zero value to the SignalAcq::SetDeepAdcBw method would prompt. 
        /// </summary>
        /// <param name="config"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            // Both casts throw InvalidCastException if the caller passes non-IQ types. No result
            // is returned in that case.
            SacqIQResult iqResult = (SacqIQResult)result;
            SacqIQConfig iqConfig = (SacqIQConfig)config;

            double ifbw = LimitIFBw(config.IfBw);
            iqResult.ActualIFBW = ifbw;
            iqResult.ActualIFType = IFTypes.WideBandDif;
            iqResult.ActualVideoDecimation = 1;

            // The limited values are written back into the config, so later stages see the clamped
            // bandwidth and sample time.
            iqConfig.IfBw = iqResult.ActualIFBW;
            iqConfig.SampleTime = LimitSampleTime(iqConfig.SampleTime);

            // since some IQ hardware does not mirror its I and Q channels, the IQ
            // bandwidth is the same in both the I and Q channels, double the
            // bandwidth of a DSP real bandwidth
            // Total BW in the downconverter is sampling rate so I&Q bandwidth is 1/2x sampling rate
            // Sampling bandwidth in the DSP is 1/2 the I&Q bandwidth.
            // Measured bandwidth is a flat baseband response equal to 1/2 the DSP sampling bandwidth.
            iqConfig.IsDualAcquisition = true;
            iqResult.IsDualAcquisition = true;
            // Only receiver 0 is previewed. Both receivers are set up from the same config, so its
            // result stands for the pair.
            m_FeldsparWBDIFReceiver[0].PreviewSetupReceiver(iqConfig, iqResult);
            return true;

        }


        /// <summary>
        /// method; inherited from BaseTestMeasurement.
        /// This method is where the desired config object is passed into the
        /// generator. The generator can choose to make decisions about configuration settings.
        /// Obtaining more detailed information about the desired test request may not be possible
        /// at this stage as some objects don't have their sweep control hooks set up yet 
        /// (timing info not known), but parameters of the test request like amplitude tolerance, frequency tolerance,
        /// measurement time, etc. are known to the generator at this stage. 
        /// </summary>
        /// <param name="config"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            bool retVal = true;
            try
            {
                // A failed cast leaves the earlier config/result in place and returns false. The
                // trigger shutdown below still runs against whatever IQConfig holds.
                SetConfig(config);
                SetResult(result);
            }
            catch (InvalidCastException) 
            {
                retVal = false;
            }

            // clear out the fractional trigger pulse stretcher
            if(m_FeldsparWBDIFTrigger != null)
            {
                m_FeldsparWBDIFTrigger.ShutdownTrigger(IQConfig.TriggerConfig);
            }

            for(int i=0; i<m_FeldsparWBDIFReceiver.Count; i++)
            {
                // This restores each receiver's saved hardware state before a new setup, whether
                // or not the cast succeeded.
                m_hardbopControl.RestoreState(m_FeldsparWBDIFReceiver[i].ReceiverApi);
            }
            
            return retVal;
        }

        /// <summary>
        /// method; inherited from BaseTestMeasurement. This is called after the early configure stage.
        /// This method represents the second stage of generator configuration; here is where the test
        /// request object will have been primed with its SweepControl information (timing), so that a
        /// more refined understanding of what this config means. In a normal CW analyzer measurement flow,
        /// this late configure method is where things typically would get set up. In the mfg test requests,
        /// it is where acquisition type parameters get written to hardware so that they are processed on the
        /// next trigger event.
        /// </summary>
        /// <returns></returns>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            if (m_FeldsparWBDIFReceiver == null)
            {
                return false;
            }

            if (!SetupReceiver(abortHandler))
            {
                return false;
            }

            // there is no RBW settle for IQ
            HadsHardwareSettling.Instance.RBWSettlingTimeSec = 0;


            m_T2DigitalIf.CurrentAcquisitionType = IQConfig.SacqReqType;


            // The receiver reports its I/Q sample rate. A period of 1/(2*rate) is used here, so at
            // 1e9 Hz the period is 0.5 ns. AutoRetrieval halves it again for merged, non-deep
            // captures.
            IQResult.ActualSamplePeriod =  1.0 / (2.0 * m_FeldsparWBDIFReceiver[0].ReceiverApi.GetSampleRate(0));
            IQResult.ActualIFBW = IQConfig.IfBw;
            IQResult.ActualIFType = IFTypes.WideBandDif;
            
            if (IQConfig.TriggerConfig.TriggerType == TriggerSource.Immediate)
            {
                ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();
                timingConfig.CompLeadDelay = (UInt32)IQConfig.CompLeadDelayForChirp;
                timingConfig.CompLagDelay = (UInt32)IQConfig.CompLagDelayForChirp;
                // The sweep covers the acquisition points plus a 1024-sample margin, converted
                // into sample-clock ticks, plus 30 ticks. For example, 1000 points, a 0.5 ns
                // period and a 2e9 clock give (2024*0.5e-9*2e9)+30 = 2054 ticks.
                timingConfig.SweepLength = (UInt64)((IQConfig.AcquisitionPoints+1024) * IQResult.ActualSamplePeriod * ToronadoDigitalIf.SampleClockRate) + 30;
                m_FeldsparWBDIFTrigger.SetupTiming(timingConfig);
            }
            if (m_FeldsparWBDIFFractionalTrigger != null)
            {
                for (int i=0; i<m_FeldsparWBDIFFractionalTrigger.Count; i++)
                {
                    m_FeldsparWBDIFFractionalTrigger[i].SetupPulseStretcherForMeas(true);
                }
            }
            return true;
        }

        /// <summary>
        ///  method; inherited from BaseTestMeasurement.
        /// This is the last method invoked before SignalAcq hands off to the idle function; if the
        /// the idle function (hold or wait) was set to either, then SignalAcq promises to call DoneWithHw.
        /// Any work in this method must be done with APIs that are immediate effect APIs; they cannot prime
        /// variables to take effect on the PreTrig index anymore. It will be done prior to the PreTrig index.
        /// Some generators need to know certain facts about the first part of the test, like DAC calc,
        /// which would be terminated during Gsweep waiting for external, hw based triggers (line7 waits,
        /// as the FGoto hardware would wait at index 0). Acquisition will not automatically abort at index 0;
        /// it depends on the test request completion. This method allows for things like large read outs of
        /// a test sequence where the size of the memory allocated to a sequence on the DAC is limited, as is
        /// the case with Mako hardware, that Mako needs to know at this stage for optimum sweep timing. If
        /// your hardware does not need to know what happened in the first half of the measurement before the
        /// first trigger, i.e., everything that your hardware needs to know about could be configured in
        /// LateConfigure, you can leave this method empty.
        /// </summary>
        public override bool PreAlign(AbortHandler abortHandler)
        {
            if (m_feldsparWBDIFIfFreqRespCompensator != null)
            {
                // -1 forces each compensator to reapply its response on the next use, instead of
                // treating its cached state as current.
                m_feldsparWBDIFIfFreqRespCompensator.CurrentState = -1; 
            }
            if (m_feldsparWBDIFExtendedIfFreqRespCompensator != null)
            {
                m_feldsparWBDIFExtendedIfFreqRespCompensator.CurrentState = -1; 
            }
            if (m_FeldsparWBDIFChirpIfFreqRespCompensator != null)
            {
                m_FeldsparWBDIFChirpIfFreqRespCompensator.CurrentState = -1;
            }
			if(m_FeldsparWBDIFDualChirpIfFreqRespCompensator != null)
			{
				m_FeldsparWBDIFDualChirpIfFreqRespCompensator.DoFreqRespCompensation();
			}
            return true;
        }

        /// <summary>
        /// method; inherited from BaseTestMeasurement.
        /// This method makes the call to the trigger object to enable acquisition (after the initial generator setup and
        /// idle function is complete); note that the setup methods called triggers before using them. For Helium use, after
        /// an index 0 node is reached, Gsweep will set the STI bit in Gcontrol and hang; a STO write will set STO bit in
        /// Gcontrol, wake up Gsweep and continue sweeping until the index increments again, hanging the sweep. This is the
        /// time when any mfg test acquisition is driven. Some generators may not care about this mechanism, and don't need
        /// to send a trigger; others need to trigger on even more detailed events as available. 
        /// </summary>
        /// <returns></returns>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE retVal = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
            int trigIndex = 0;

            if ((IQConfig != null) && (m_FeldsparWBDIFTrigger != null))
            {
                // This must run before the trigger hardware is set up. It fills
                // m_RxGainCompensation and rewrites the trigger config (paired sync, latency,
                // delays) that SetupTrigger then reads.
                FinishTriggerSetup(abortHandler);

                if (m_FeldsparWBDIFTrigger.SetupTrigger(IQConfig.TriggerConfig, trigIndex, abortHandler))
                {
                    // wait for the trigger to settle
                    retVal = m_FeldsparWBDIFTrigger.WaitForSettled(IQConfig.TriggerConfig, abortHandler, -1);
                    if (retVal != SacqReturnCODE.sacqReturnOK)
                        return retVal;

                    SacqReturnCODE parallelRetCode = SacqReturnCODE.sacqReturnOK;
                    // Both receivers start in parallel so their start times differ as little as
                    // possible. Any non-OK code wins over OK. If both fail, the last writer's code
                    // is kept.
                    Parallel.For(0, m_FeldsparWBDIFReceiver.Count, i =>
                    {
                        using (ParallelAbortHandler parallelAbortHandler = new ParallelAbortHandler(abortHandler))
                        {
                            SacqReturnCODE ret = StartReceiver(parallelAbortHandler, i);
                            if (ret != SacqReturnCODE.sacqReturnOK)
                                parallelRetCode = ret;
                        }
                    });
                    retVal = parallelRetCode;
                    // This timestamp is the reference for the rollover estimate in AutoRetrieval.
                    // Taking it after both receivers have started keeps the elapsed time from
                    // being too long.
                    m_ReceiverStartTime = DateTime.Now;
                    if(m_DualCompensator.SyncLO)
                    {
                        // With synchronized LOs, the low mixer NCO is restarted after the
                        // receivers run, so both bands share a phase reference.
                        m_LowNcoControl.Restart();
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// method; inherited from BaseTestMeasurement.
        /// This method is called, typically, after setup has completed; it is used for arming the trigger hardware
        /// for a type of trigger that has arming properties. Some generators may not support arm/initiate type triggering.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE retVal = SacqReturnCODE.sacqReturnOK;
            if (!m_FeldsparWBDIFTrigger.ArmTrigger(IQConfig.TriggerConfig, 0, abortHandler))
            {
                retVal = SacqReturnCODE.sacqReturnFAILURE;
            }
        
            return retVal;
        }

        /// <summary>
        /// method; inherited from BaseTestsMeasurement. This method is typically called immediately after the call to set up the trigger (which enables
        /// the trigger hardware); the generator can verify that the call to enable the trigger was successful. 
        /// </summary>
        /// <returns></returns>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE retVal = SacqReturnCODE.sacqReturnOK;

            SacqReturnCODE verifyRetVal = m_FeldsparWBDIFTrigger.VerifyTrigger(IQConfig.TriggerConfig, 0, abortHandler);
            if (verifyRetVal != SacqReturnCODE.sacqReturnOK)
            {
                retVal = verifyRetVal;
            }

            if(m_DBFSDetector != null)
            {
                // The detector is read here and the value discarded. Only the side effect of the
                // read takes place.
                var currentDbfs = m_DBFSDetector.DBFS;
            }

            if ((retVal == SacqReturnCODE.sacqReturnOK) && (m_TrigOutRouter != null))
            {

                for (int i = 0; i < m_TrigOutRouter.Count; i++)
                {
                    // Routers are told that measuring has started only if the trigger verified.
                    // AutoRetrieval sends the matching stopped call for each receiver.
                    m_TrigOutRouter[i].MeasuringStarted();
                }
            }
            return retVal;
        }


        /// <summary>
        /// method; inherited from BaseTestMeasurement.
        /// This method follows the class's trigger setup; GetData is where a class might call the InitiateAcq method if the trigger was the
        /// type that needs to be initiated, or this would also be the time to start acquisitions, if any, on trigger systems that defer
        /// their data acquisition til after being armed by some method like a hardware event or start subsystem type software call. This
        /// method is the  fundamental core of the capability incrementally added to the Jade generator classes to allow for parallelization
        /// of compute-heavy and lock-prone tasks and the easier management of variable execution times found in Jade, normal Sweep Control
        /// and MarkerControl.
        /// </summary>
        /// <returns></returns>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool status = true;
            bool adcOvlDetected = false;
            // There is one sample count per receiver: index 0 low, index 1 high. These counts
            // align the two streams in the merge.
            Int64[] sampleOffsets = new Int64[2];

            if ((IQConfig == null) || (IQResult == null) || (m_FeldsparWBDIFReceiver == null))
            {
                return status;
            }

            m_CaptureInfo = new DualDeepCaptureInfo();

            IMergedDataBuffer displayBuffer = ((IQResult.Signal as Signal).Data as IMergedDataBuffer);

            // This is measured before data retrieval begins. It becomes the wall-clock bound used
            // to find counter wraps.
            TimeSpan triggerLapseTime = (DateTime.Now - m_ReceiverStartTime);
            double sampleRate = m_FeldsparWBDIFReceiver[0].ReceiverApi.GetSampleRate(0);

            try
            {
                Parallel.For(0, m_FeldsparWBDIFReceiver.Count, i =>
                 {
                    if (displayBuffer != null)
                    {
                        // Each worker selects its own sub-buffer (1 for low, 2 for high) so the
                        // parallel reads don't write into each other. The finally block resets it
                        // to the merged buffer 0.
                        displayBuffer.ActiveBuffer = (uint)(i + 1);
                        displayBuffer.ThreadBuffer = i + 1;
                    }
                    using (ParallelAbortHandler parallelAbortHandler = new ParallelAbortHandler(abortHandler))
                    {
                        // The two workers both write this shared flag. Each worker only clears
                        // it, so a failure on either receiver is kept.
                        if (!m_FeldsparWBDIFReceiver[i].GetData(0, IQResult, m_RxGainCompensation[i], parallelAbortHandler))
                            status = false;
                    }
                    m_TrigOutRouter[i].MeasuringStopped();
                    sampleOffsets[i] = (long)m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RxFpga.Meas0SampCnt.Read();
                    long trigDelay = (long)m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RxFpga.Meas0.TrigDelay;
                    if (trigDelay < 0)
                    {
                        // A negative trigger delay means capture started before the counted
                        // sample, so the offset moves back by that many samples.
                        sampleOffsets[i] = sampleOffsets[i] + trigDelay;    // add negative delay to sample count
                    }

                    TimeSpan triggerDelay;
                    // Meas0SampCnt is updated just once at the low adc rate so at low sample rate, add trigger delay for extra accuracy.
                    if (m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.Channels[0].TriggerDelay > 0 && i == 0)
                    {
                        // Here the trigger delay in samples is turned into 100 ns ticks. For
                        // example, 1000 samples at 1e8 Hz gives 1000/(1e-7*1e8) = 100 ticks, which
                        // is 10 µs. Only receiver 0 adds it, because the shared lapse time would
                        // otherwise be increased twice.
                        triggerDelay = new TimeSpan((long)(m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.Channels[0].TriggerDelay / (1E-7 * sampleRate)));
                        triggerLapseTime = triggerLapseTime.Add(triggerDelay);
                    }
                    // This is the time for the 32-bit sample counter to wrap. At 1e9 Hz that is
                    // about 4.29 s.
                    TimeSpan maxSamplePeriodTimeSpan = new TimeSpan((long)((double)uint.MaxValue / ((sampleRate * 1.0E-7))));

                    // This is the time it takes to aquire the the Meas0SampCnt readback.
                    double samplesPerSecond = sampleOffsets[i] / sampleRate;
                    TimeSpan measSampleCntTimeSpan = new TimeSpan((long)(samplesPerSecond / (1.0E-7)));
                    TimeSpan timeLapseMinusSampleTime = triggerLapseTime - measSampleCntTimeSpan;

                    if (timeLapseMinusSampleTime > maxSamplePeriodTimeSpan)
                    {
                        // Any elapsed time beyond the counted samples that exceeds one wrap period
                        // is turned into whole wraps of 2^32 samples. Each wrap is added back onto
                        // the raw count.
                        long numRollovers = (long)(timeLapseMinusSampleTime.TotalMilliseconds / maxSamplePeriodTimeSpan.TotalMilliseconds);
                        sampleOffsets[i] = sampleOffsets[i] + (numRollovers * (long)(((double)uint.MaxValue + 1)));
                    }
                 });
            }
            finally
            {
                if (displayBuffer != null)
                {
                    displayBuffer.ActiveBuffer = 0;
                    displayBuffer.ThreadBuffer = -1;
                }
            }

            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
            {
                // An overrange on either receiver marks the whole merged result as overranged.
                adcOvlDetected |= m_FeldsparWBDIFReceiver[i].ADCOverRange;
            }

            // Only receiver 0's gain compensation is reported, even though each stream was scaled
            // with its own value.
            IQResult.ReceiverGainCompensation = m_RxGainCompensation[0];
            IQResult.ActualIFBW = IQConfig.IfBw;
            IQResult.ActualIFType = IQConfig.IFType;
            IQResult.ADCOverRange = adcOvlDetected;

            if (!IQConfig.DeepCapture)
            {
                // Halve the sample period to counteract the factor of two decimation
                // that happens in MergeIQStreams
                IQResult.ActualSamplePeriod /= 2;
                // Merging two streams doubles the output rate. Deep captures are merged later at
                // playback, so their period is left unhalved here.
                IQResult.Signal.SamplePeriod /= 2;
            }
            IQResult.TriggerDelayRemainderInSecs = 0;
            IQResult.TriggerInterpTimeInSecs = 0;
            if (m_FeldsparWBDIFTrigger != null)
            {
                IQResult.TriggerDelayRemainderInSecs = m_FeldsparWBDIFTrigger.GetTriggerDelayRemainderInSecs(0);
            }
            if (m_FeldsparWBDIFFractionalTrigger != null)
            {
                // Fractional trigger interpolation and pulse stretcher delays are subtracted from
                // the reported trigger time. The stretcher is then released.
                IQResult.TriggerInterpTimeInSecs -= m_FeldsparWBDIFFractionalTrigger[0].GetTriggerAlignmentRatioForDecimatedClocks(0) * IQResult.ActualSamplePeriod;
                IQResult.TriggerInterpTimeInSecs -= m_FeldsparWBDIFFractionalTrigger[0].GetPulseStretcherTriggerDelay();
                m_FeldsparWBDIFFractionalTrigger[0].SetupPulseStretcherForMeas(false);
            }


            if (!abortHandler.abortRequested())
            {
                double[] deltaFreqs = new double[2]{m_LowNcoControl.DeltaFrequency, 
                                                    m_HighNcoControl.DeltaFrequency};
                int referenceBin = (int)m_LowNcoControl.ReferenceBin; // mixers are hardwired to same reference bin
                double phaseDeltaFactor = m_LowNcoControl.PhaseDeltaFactor;  // mixers are hardwired to this value

                double trigDelayLowOnly;
                double trigDelayHighOnly;
                double trigDelayLowAndHighCombined;
                int filterLength;
                double deltaFreq;
                double paddedLag;
                double[] feldsparDelays = new double[2];


                // For the two calls below, only the first output (each receiver's own delay) is
                // kept. The other outputs from receiver 0 are overwritten by receiver 1's call.
                m_FeldsparWBDIFReceiver[0].ReceiverApi.ReceiverApi.GetTriggerAdjustments(out trigDelayLowOnly, out trigDelayLowAndHighCombined,
                                                                                         out filterLength, out deltaFreq, out paddedLag);
                m_FeldsparWBDIFReceiver[1].ReceiverApi.ReceiverApi.GetTriggerAdjustments(out trigDelayHighOnly, out trigDelayLowAndHighCombined,
                                                                         out filterLength, out deltaFreq, out paddedLag);

                feldsparDelays = new double[2]{trigDelayLowOnly, trigDelayHighOnly};

                CalibrationFilterType filterType = (m_FeldsparWBDIFReceiver[0].ReceiverApi.ReceiverApi.Calibration as IFCalibration).CurrentFilterType;
                if (!IQConfig.DeepCapture)
                {
                    // Two times the acquisition points are passed, because the merged signal has
                    // twice the samples of each stream. Spectral inversion is passed negated, as
                    // the merge expects.
                    m_DualCompensator.MergeIQStreams(displayBuffer,
                                                     IQConfig.AcquisitionPoints * 2, sampleRate,
                                                     referenceBin, phaseDeltaFactor, sampleOffsets, deltaFreqs, feldsparDelays,
                                                     filterType, !IQConfig.SpectralInversion, abortHandler);
                }
                else
                {
                    // For a deep capture, everything the merge needs is saved so ReadData can do
                    // the same merge at playback.
                    m_CaptureInfo.SampleOffsets = sampleOffsets;
                    m_CaptureInfo.DeltaFreqs = deltaFreqs;
                    m_CaptureInfo.FeldsparDelays = feldsparDelays;
                    m_CaptureInfo.FilterType = filterType;
                    m_CaptureInfo.SampleRate = sampleRate;
                    m_CaptureInfo.SpectralInversion = IQConfig.SpectralInversion;
                    m_CaptureInfo.ReferenceBin = referenceBin;
                    m_CaptureInfo.PhaseDeltaFactor = phaseDeltaFactor;
                }
            }
            return status;
        }

        /// <summary>
        /// method; inherited from BaseTestMeasurement.
        /// This method is called at the end of GetData. This method is intended to process any overload / DBFS detectors that the SignalAcq
        /// application has indicated. The feature is there,but is not widely supported as of oct./2007; to use this feature (ADC overload capability),
        /// your Manufacturing acquisition object should accept a IDbfsOverRangeDetection reference and then use the IDbfsOverRangeDetection interface
        /// provided for ADC overload detection. You can then report ADC overload by calling
        /// ReportAdcOverloadStatus(success) on it. This method can be useful in prototype Manufacturing SignalAcquisition generator to see how
        /// variable setting and dsp synchronization is done.
        /// </summary>
        /// <returns></returns>
        public override bool PostAcquire()
        {
            // pass any over-range information to the ADC overload detector
            if (m_OverloadDetector != null)
            {
                m_OverloadDetector.ReportAdcOverloadStatus(IQResult.ADCOverRange);
            }

            if (m_DBFSDetector != null)
            {
                IQResult.DBFS = m_DBFSDetector.DBFS;
            }
            return true;
        }

        /// <summary>
        /// method; inherited from BaseTestMeasurement.
        /// This method is the last set of instructions that get executed before SignalAcq protocol has ended. This is where you would
        /// manage variable cleanup. In the mfg test request SignalAcq objects, some things that could get managed here are processing
        /// objects like the consumers of the acquired data, like the triggers, the receivers, and other fpga based acquisition systems,
        /// like digif or videoif, if needed. This could be a time to perform some clean up or shut-downs, etc.
        /// </summary>
        /// <returns></returns>
        public override bool DoneWithHw()
        {
            if (m_FeldsparWBDIFReceiver != null)
            {
                // Deep-capture receivers and the trigger are left running so stored data can be
                // played back later. They are stopped only for normal captures.
                if (!IQConfig.DeepCapture)
                {
                    Parallel.For(0, m_FeldsparWBDIFReceiver.Count, i =>
                    {
                        m_FeldsparWBDIFReceiver[i].Stop();
                        m_FeldsparWBDIFReceiver[i].CleanUpAcquisition();
                    });
                }
            }
            if (m_FeldsparWBDIFTrigger != null)
            {
                if (!IQConfig.DeepCapture)
                    m_FeldsparWBDIFTrigger.ShutdownTrigger(IQConfig.TriggerConfig);
            }
            return true;
        }

        /// <summary>
        /// ReadData is used for manufacturing acquisition. This will read the data that was previously stored in a capture buffer.
        /// This is slightly different from the GetData method in that this is called at a later time and is not initiated by a trigger.
        /// This is an extension of SignalAcq::CapturePlaybackInit(), CapturePlaybackGetData(), and CapturePlaybackDone().
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
        {
            Int64[] sampleOffsets = new Int64[2];

            if (settings.Length == 0)
            {
                return;
            }

            IMergedDataBuffer displayBuffer = (settings.OutputBuffer as IMergedDataBuffer);

            DualDeepCaptureInfo dualInfo = settings.CaptureInfo as DualDeepCaptureInfo;
            // halve the offset since we are reading two streams of IQ in the same amount of time
            settings.Offset /= 2;
            settings.Channel = settings.Channel % 2;            // the channel setting is irrelevant for dual IF -- only use the first 2 indexes (1x2 array)

            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
            {
                if (displayBuffer != null)
                {
                    displayBuffer.ActiveBuffer = (uint)(i + 1);
                }
                // Each stream is replayed with the gain compensation recorded for its own receiver
                // at capture time.
                settings.GainCompensation = dualInfo.CaptureInfos[i].ReceiverGainCompensation;
                if (displayBuffer != null && displayBuffer.Buffer != null)
                {
                    m_FeldsparWBDIFReceiver[i].ReadData(settings, results, true);
                }
                
            }

            //////////////////////////////////////////////////////////////////////////////////////////////////////
            // Merge the data
            //////////////////////////////////////////////////////////////////////////////////////////////////////

            sampleOffsets[0] = dualInfo.SampleOffsets[0] + settings.Offset;
            // The capture-time counter offsets are moved by the playback start, so the merge
            // aligns the same two sample windows.
            sampleOffsets[1] = dualInfo.SampleOffsets[1] + settings.Offset;

            if (displayBuffer != null)
            {
                displayBuffer.ActiveBuffer = 0;

                if (displayBuffer.Buffer != null)
                {
                    m_DualCompensator.MergeIQStreams(displayBuffer,
                                        settings.Length * 2, dualInfo.SampleRate,
                                        dualInfo.ReferenceBin, dualInfo.PhaseDeltaFactor, sampleOffsets, dualInfo.DeltaFreqs, dualInfo.FeldsparDelays,
                                        dualInfo.FilterType, !dualInfo.SpectralInversion, settings.AbortHandler);
                }
            }
        }


        #endregion

        #region Protected methods
        protected virtual void SetConfig(SacqBaseConfig configIn)
        {
            m_IQConfig = (SacqIQConfig)configIn;
        }

        protected virtual void SetResult(SacqBaseResult resultIn)
        {
            m_IQResult = (SacqIQResult)resultIn;
        }


        protected virtual double LimitIFBw(double bw)
        {
            DifCapabilitiesContainer dcc = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.WideBandDif));

            // limit the IF BW based on the processing speed
            if (dcc.MaxIFBw < bw)
            {
                bw = dcc.MaxIFBw;
            }
            return bw;
        }

        protected virtual double LimitSampleTime(double st)
        {
            DifCapabilitiesContainer dcc = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.WideBandDif));
            // The minimum sample time comes from the maximum rate. At 2e9 Hz it is 0.5 ns.
            double minSampleTime = 1 / dcc.MaxSampleRate;
            if (st < minSampleTime)
            {
                st = minSampleTime;
            }
            return st;
        }

        protected virtual bool SetupReceiver(AbortHandler abortHandler)
        {
            bool retVal = true;

            IQConfig.CalFilterAutoScaling = true;
            // limit the IF BW based on the processing speed
            IQConfig.IfBw = LimitIFBw(IQConfig.IfBw);

            IQConfig.SampleTime = LimitSampleTime(IQConfig.SampleTime);

            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
            {
                // Every receiver is set up even after one fails. Any failure makes the result
                // false.
                retVal &= m_FeldsparWBDIFReceiver[i].SetupReceiver(m_IQConfig);
            }

            return retVal;
        }

        protected virtual void FinishTriggerSetup(AbortHandler abortHandler)
        {
            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
            {
                m_RxGainCompensation[i] = ComputeReceiverGainCompensation(IQConfig, i);
            }
            if (m_DualCompensator.SyncLO)
            {
                IQConfig.TriggerConfig.PairedSync = true;
            }
            else
            {
                IQConfig.TriggerConfig.PairedSync = false;
            }
            TriggerSource triggerSource = IQConfig.TriggerConfig.TriggerType;
            if ((triggerSource == TriggerSource.PeriodicExternal) || (triggerSource == TriggerSource.PeriodicInternal))
            {
                switch (IQConfig.TriggerConfig.FrameSyncMode)
                {
                    case PeriodTrigSyncSource.Line2:
                        triggerSource = TriggerSource.LVDSLine2RisingEdge;
                        break;
                    case PeriodTrigSyncSource.Line3:
                        triggerSource = TriggerSource.LVDSLine3RisingEdge;
                        break;
                    case PeriodTrigSyncSource.PassNumber:
                        triggerSource = TriggerSource.LVDSLine7RisingEdge;
                        break;
                    case PeriodTrigSyncSource.SynthSweepBus:
                        triggerSource = TriggerSource.LVDSPeriodicRisingEdge;
                        break;
                    case PeriodTrigSyncSource.Magnitude:
                        triggerSource = TriggerSource.Magnitude;
                        break;
                    case PeriodTrigSyncSource.Off:
                        triggerSource = TriggerSource.Immediate;
                        break;

                }
            }
            if(IQConfig.SacqReqType == SacqReqTypes.IQAcq) 
            {
                // This is added on every trigger setup. The config is not reset between calls, so
                // the adjust builds up if the same config object is reused.
                IQConfig.TriggerConfig.TriggerFilterDelayAdjust += sm_StitchingDelay;
            }
            IQConfig.TriggerConfig.TriggerMode = TriggerModeEnum.SelfArmAndGSweepInitiate;
            IQConfig.TriggerConfig.TriggerLatencyAdjust = m_SystemDelayCompensator.GetIQTriggerLatency(IQConfig.IFType,
                                                                                                       triggerSource);
            // The trigger level is compensated with receiver 0 (low band) gain only.
            IQConfig.TriggerConfig.ReceiverALevelCompensation = m_RxGainCompensation[0];

            // compute the IQ CF trigger delay compensation for adjustIqCalFilterLags.
            // this adjusts for the trigger delay between trigger and the first IQ (or data)
            // sample into the alignment process.
            // note, adjusting the aperture is for trigger delay of the alignment proc, so no
            // need to adjust the base trigger delay to the entire test request.
            if (triggerSource == TriggerSource.PeriodicExternalFromAscent)
            {
                if ((IQConfig.SacqReqType == SacqReqTypes.IQAcq) && (m_FeldsparWBDIFReceiver != null))
                {
                    int sweepReferenceBin = 0;
                    int displaySweepReferenceBin = 0;
                    int displaySweepReferenceBin2 = 0;
                    int windowLength                = 0;
                    double tempMaxSampleTime = double.MinValue;

                    for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                    {
                        if ((m_FeldsparWBDIFReceiver[i].ReceiverApi != null) &&
                            (m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi != null) &&
                             (m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.Available) )
                        {
                            double sampleRate = m_FeldsparWBDIFReceiver[i].ReceiverApi.GetSampleRate(0);
                            
                            // determine lagBin based on the phase of lagBin partial bin
                            double displayFrequencyBins = m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.Channels[0].DisplayedFrequencyBins;
                            // DisplayedFrequencyBins/1024 scales the sample rate to the binning
                            // span. Later division by the bin count gives one bin's width.
                            double binningFrequency = displayFrequencyBins / 1024;
                            double binWidth = sampleRate * binningFrequency;
                            double minFrequency = binWidth / 2;
                            double binHz = 0;
                            binWidth = binWidth / displayFrequencyBins;
                            // determine the phase shift due to fractional bin
                            if (i == 1)
                                binHz = (434 - m_HighNcoControl.ReferenceBin) * binWidth;
                            else
                                binHz = (434 - m_LowNcoControl.ReferenceBin) * binWidth;
                            // The minimum frequency is half the bin span, shifted by the distance
                            // of this receiver's NCO reference bin from bin 434.
                            minFrequency -= binHz;

                            double maxSampleTime = m_FeldsparWBDIFReceiver[i].GetDisplayFrequencyBins(IQConfig.IfBw, sampleRate, m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.WindowLength,
                                                                true, ref windowLength, ref displaySweepReferenceBin, ref sweepReferenceBin, ref displaySweepReferenceBin2);
                            if (tempMaxSampleTime < maxSampleTime)
                            {
                                tempMaxSampleTime = maxSampleTime;
                            }

                            double ampOffsetInGamma = m_FeldsparWBDIFReceiver[i].SetRtsaGainCompensation(m_RxGainCompensation[i]);
                            m_FeldsparWBDIFReceiver[i].SetupFMTFrequencyAndAmplitudeBinOffsets(i, sweepReferenceBin, displaySweepReferenceBin2, displaySweepReferenceBin,
                                                                                             IQConfig.TriggerConfig.UserCenterFrequency, minFrequency,
                                                                                             IQConfig.TriggerConfig.UserAmplitudeOffset,
                                                                                             ampOffsetInGamma, true);
                        }
                    }
                    // The largest value returned for any receiver replaces IfBw when it is
                    // positive and different.
                    if (tempMaxSampleTime > 0 && tempMaxSampleTime != IQConfig.IfBw)
                    {
                        IQConfig.IfBw = tempMaxSampleTime;
                    }
                    IQConfig.TriggerConfig.TriggerDelaySec += m_SystemDelayCompensator.GetFMTTriggerDelayCompensation(IQResult.ActualSamplePeriod);
                }
            }
        }

        protected virtual SacqReturnCODE StartReceiver(AbortHandler abortHandler, int which)
        {
            if (IQConfig.TriggerConfig.TriggerType == TriggerSource.Magnitude)
            {
                // With a magnitude trigger, triggering is blocked while the receiver starts, so a
                // start-up transient does not fire it.
                m_FeldsparWBDIFReceiver[which].ReceiverApi.ReceiverApi.BlockMagnitudeTrigger(true);
            }
            m_FeldsparWBDIFReceiver[which].Start(true);
            // read this register to clear any residual state in the hardware
            if (m_DualCompensator.SyncLO)
                m_FeldsparWBDIFReceiver[which].ReceiverApi.ReceiverApi.RxFpga.Control.Read();
            return SacqReturnCODE.sacqReturnOK;
        }

        #endregion

        #region Private section
        /// <summary>
        /// The compensation factors that should be applied at the receiver stage are computed here. 
        /// Combine the SA level compensation with the RTSA compensation for each case.
        /// </summary>
        /// <returns></returns>
        private double ComputeReceiverGainCompensation(SacqIQConfig config, int which)
        {
            double retVal;
            if (m_feldsparWBDIFAdcScaleCompensator != null)
            {
                retVal = m_feldsparWBDIFAdcScaleCompensator.Scale;
            }
            else
            {
                retVal = 1.0;
            }

            // gains are all below reference, so negate the gain
            double gainDB = -config.FeGain;                          // Receiver gain compensation is handled through RX RF attenuation now.

            // correct for receiver mismatch from second Nyquist to first
            gainDB += m_FeldsparWBDIFReceiver[which].ReceiverApi.FlatnessVideoShift;

            // convert from dB to linear gain in amplitude
            retVal *= Math.Pow(10.0, (gainDB / 20.0));

            return retVal;
        }

        #endregion
    }
}
