using System;
using Agilent.Physics;
using Agilent.SA.BackusDsp;
using Agilent.PhysicsServices;
using Agilent.Physics.NativeWrapper;
using Agilent.SAPhysics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.AlignData;
using Agilent.CommonBaseband.HWControl;
using System.Diagnostics.CodeAnalysis;

namespace HADS.SigAcq
{
    /// Compliant class for SigAcq board acquisitions
    /// 
    /// Ported from legacy C++ 'FeldsparWBDIFAdcGenerator.cpp'
    /// 
    /// Uses Receiver and trigger hardware physics objects to complete
    /// acquisition.  These components should be used for contiguous
    /// acquisitions with a period of 1 video.
    public class FeldsparWBDIFAdcGenerator : SacqAdcGenerator
    {
        #region private members
        FeldsparWBDIFReceiver m_FeldsparWBDIFReceiver = null;
        FeldsparWBDIFTrigger m_FeldsparWBDIFTrigger = null;
        FeldsparWBDIFOverloadDetector m_OverloadDetector = null;
        FeldsparWBDIFDualAdcGenerator m_FeldsparWBDIFDualAdcGenerator = null;
        HWCapabilitiesContainer m_HWCapabilitiesContainer = null;
        DifCapabilitiesManagerFeldsparWBDIF m_DifCapabilitiesManager = null;

        // Store configs
        SacqADCConfig m_Config;
        SacqADCResult m_Result;
        #endregion

        #region hardware checker and binders
        /// property 
        /// returns true when FeldsparWBDIF hardware 
        /// has been bound
        public override bool ValidHardware
        {
            get
            {
                // Both objects must be bound and must each report valid hardware; a missing one
                // makes the generator unusable.
                return ((m_FeldsparWBDIFReceiver != null)
                     && (m_FeldsparWBDIFTrigger != null) &&
                     (m_FeldsparWBDIFReceiver.ValidHardware &&
                      m_FeldsparWBDIFTrigger.ValidHardware));
            }
        }

        /// Binds hardware objects
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // ReBind looks up the receiver and trigger; the other lookups stay here, so a later
            // ReBind leaves them as they are.
            ReBind(hwMgr);

            m_OverloadDetector =
                hwMgr.GetHardware("FeldsparWBDIFOverloadDetector")
                as FeldsparWBDIFOverloadDetector;

            m_FeldsparWBDIFDualAdcGenerator =
                hwMgr.GetHardware("WBDIFDualAdcGenerator")
                as FeldsparWBDIFDualAdcGenerator;

            m_HWCapabilitiesContainer =
                hwMgr.GetHardware("HWCapabilitiesContainer")
                as HWCapabilitiesContainer;

            m_DifCapabilitiesManager =
                hwMgr.GetHardware("DifCapabilitiesManagerFeldsparWBDIF")
                as DifCapabilitiesManagerFeldsparWBDIF;
        }

        /// May be used for rebinding and looking up other hardware
        /// Will return false after rebind is complete
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_FeldsparWBDIFReceiver =
                hwMgr.GetHardware("FeldsparWBDIFReceiver")
                as FeldsparWBDIFReceiver;

            m_FeldsparWBDIFTrigger =
                hwMgr.GetHardware("FeldsparWBDIFTrigger")
                as FeldsparWBDIFTrigger;

            // False tells the caller binding is finished and need not be retried.
            return false; // binding done
        }
        #endregion

        #region methods
        /// Tells if this hardware is compatible with a given acquisition type
        /// 
        /// Used by AcqLoopReq to ensure compatibility.
        /// 
        /// SacqBaseConfig reprenting the requested acquisition
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            if (config.SacqReqType == SacqReqTypes.ADCAcq)
            {
                if (config.IFType != IFTypes.ifABSOLUTE_FREQ)
                {
                    return false;
                }

                // The bandwidth limit is checked only when the dual generator is bound; without
                // it, any absolute-frequency ADC request is accepted whatever its bandwidth.
                if (this.m_FeldsparWBDIFDualAdcGenerator != null)
                {
                    // check bandwidth
                    SacqADCConfig adcConfig = (SacqADCConfig)config;
                    // A direct cast throws on a wrong type rather than returning null, so this
                    // branch is reached only for a null config.
                    if (adcConfig == null)
                    {
                        return false; // something wrong check.
                    }

                    // Capabilities are looked up for absolute-frequency IF only, matching the
                    // early return above, so any other IF type is rejected before this point.
                    DifCapabilitiesContainer container = this.m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.ifABSOLUTE_FREQ, false));
                    double maxIFBW = container.MaxIFBw;
                    // With the doubler active the usable IF bandwidth is halved, e.g. a 160 MHz
                    // container limit allows at most 80 MHz of requested bandwidth.
                    if (this.m_DifCapabilitiesManager.Doubler)
                    {
                        maxIFBW = maxIFBW / 2.0;
                    }

                    // A bandwidth exactly equal to the limit is still accepted; only a strictly
                    // larger one is refused.
                    if (config.IfBw > maxIFBW)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// PreviewSetupData
        /// 
        /// Called before any other methods in the hardware
        ///  - preview cards before we are committed to configure hardware
        public override bool PreviewSetupData(SacqBaseConfig config,
                                              SacqBaseResult result)
        {
            SacqADCResult adcResult = (SacqADCResult)result;
            SacqADCConfig adcConfig = (SacqADCConfig)config;

            // Only the receiver previews the setup; the trigger is set up later, in SetupTrigger.
            m_FeldsparWBDIFReceiver.PreviewSetupReceiver(adcConfig, adcResult);

            adcResult.ActualIFType = IFTypes.ifABSOLUTE_FREQ;
            // No video decimation is applied, matching the single-video period this generator
            // acquires.
            adcResult.ActualVideoDecimation = 1;

            return true;
        }

        /// EarlyConfigure
        /// 
        /// preview cards before we are committed to reserve resource on HW
        public override bool EarlyConfigure(SacqBaseConfig config,
                                            SacqBaseResult result)
        {
            try
            {
                // The casts are kept for the later steps, which take no config argument; a wrong
                // request type leaves the fields unchanged and reports failure.
                m_Config = (SacqADCConfig)config;
                m_Result = (SacqADCResult)result;
            }
            catch (InvalidCastException)
            {
                return false;
            }
            return true;
        }

        /// LateConfigure
        /// 
        /// commit to real cards to meet configuration
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            if (m_FeldsparWBDIFReceiver == null)
            {
                return false;
            }

            // setup receiver
            if (!m_FeldsparWBDIFReceiver.SetupReceiver(m_Config))
            {
                return false;
            }

            return true;
        }

        /// PreAlign
        /// 
        /// not used... most things done in PreviewSetupData
        /// Code is flexible here though incase we need to delay
        /// setting any of these steps until later
        public override bool PreAlign(AbortHandler abortHandler)
        {
            return true;
        }

        /// SetupTrigger
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
            int simpleTriggerAcqNumber = 0;

            // The trigger mode is forced to immediate internal before the trigger is set up,
            // overriding whatever the request carried.
            m_Config.TriggerConfig.TriggerMode = Agilent.Physics.TriggerModeEnum.ImmediateInternal;

            if ((m_Config.TriggerConfig.TriggerType == TriggerType.Video))
            {
                if (m_Config.TriggerConfig.InternalFreeRun)
                {
                    // no need to do a first Acq
                    m_Config.TriggerConfig.IsFirstAcquisition = false;
                }
            }

            // The receiver starts only after the trigger setup succeeds; otherwise the
            // trigger-configuration failure code is returned.
            if ((m_Config != null) && (m_FeldsparWBDIFTrigger != null) &&
                m_FeldsparWBDIFTrigger.SetupTrigger(m_Config.TriggerConfig, simpleTriggerAcqNumber, abortHandler))
            {
                // clear any pending acqs already there?
                m_FeldsparWBDIFReceiver.Start(true);

                returnCode = SacqReturnCODE.sacqReturnOK;
            }
            return returnCode;
        }

        /// ArmTrigger
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            int simpleTriggerAcqNumber = 0;
            if (m_FeldsparWBDIFTrigger.ArmTrigger(m_Config.TriggerConfig, simpleTriggerAcqNumber, abortHandler))
            {
                return SacqReturnCODE.sacqReturnOK;
            }
            return SacqReturnCODE.sacqReturnFAILURE;
        }

        /// VerifyTrigger
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            int simpleTriggerAcqNumber = 0;
            return m_FeldsparWBDIFTrigger.VerifyTrigger(m_Config.TriggerConfig, simpleTriggerAcqNumber, abortHandler);
        }

        /// AutoRetrieval
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool success = true;

            // lets extract the data from acq
            if ((m_Config != null) && (m_Result != null))
            {
                // Receiver data is read into the result, and the overload flag it returns is kept
                // for PostAcquire.
                m_Result.ADCOverRange = m_FeldsparWBDIFReceiver.GetADCData(m_Result, abortHandler);
            }

            m_Result.AcquiredPoints = m_Config.AcquisitionPoints;
            // The sample period is the inverse of twice the receiver sample rate, e.g. a rate of
            // 100e6 gives 1 / 200e6 = 5 ns.
            m_Result.ActualSamplePeriod = 1.0 / (m_FeldsparWBDIFReceiver.ReceiverApi.GetSampleRate(0) * 2);
            m_Result.ActualIFType = IFTypes.ifABSOLUTE_FREQ;
            m_Result.Signal.SamplePeriod = m_Result.ActualSamplePeriod;
            m_Result.Signal.ScaleValue = 1.0;
            // The retrieved samples are marked packed with unit scaling, so no further scaling is
            // applied to them.
            m_Result.Signal.Packed = true;

            return success;
        }

        /// DoneWithHw
        /// 
        /// Called after all data has been acquired from hardware.
        /// This is useful for when cleanup can take a while to complete and we 
        /// need to release the hardware ASAP.
        /// 
        /// This is the last guarenteed opportunity to communicate with the hardware
        /// before it is released for usage by other threads
        public override bool DoneWithHw()
        {
            if (m_FeldsparWBDIFReceiver != null)
            {
                // The receiver is stopped before its acquisition is cleaned up.
                m_FeldsparWBDIFReceiver.Stop();
                m_FeldsparWBDIFReceiver.CleanUpAcquisition();
            }

            if (m_FeldsparWBDIFTrigger != null)
            {
                // The trigger shutdown uses the trigger config stored by EarlyConfigure.
                m_FeldsparWBDIFTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            return true;
        }

        /// PostAcquire that takes place after complete Acq loop has done
        public override bool PostAcquire()
        {
            // let overload detector know if we are overloaded
            if (m_OverloadDetector != null)
            {
                // Reports the overload state from the last AutoRetrieval.
                m_OverloadDetector.ReportAdcOverloadStatus(m_Result.ADCOverRange);
            }

            return true;
        }
        #endregion
    }
}
