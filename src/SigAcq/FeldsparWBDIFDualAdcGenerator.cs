using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.SA.BackusDsp;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.DSPSignal;
using Agilent.PhysicsServices;

namespace HADS.SigAcq
{
    /// Compliant class for SigAcq board acquisitions
    ///
    /// Ported from legacy C++ 'FeldsparWBDIFAdcGenerator.cpp'
    /// 
    /// Uses Receiver and trigger hardware physics objects to complete
    /// acquisition.  The Receiver objects will be set up to run contiguously.
    /// The trigger hardware has been sped up to acquire contiguously periods 
    /// >= 1 video.
    /// 
    /// Uses new SAPhysics IMergedDataBuffer class for 
    /// data captured from both receivers. 
    public class FeldsparWBDIFDualAdcGenerator : SacqAdcGenerator
    {
        #region private members
        List<FeldsparWBDIFReceiver> m_FeldsparWBDIFReceiver = null;
        FeldsparWBDIFTrigger m_FeldsparWBDIFTrigger = null;
        FeldsparWBDIFOverloadDetector m_OverloadDetector = null;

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
                // Exactly two receivers must be bound and all of them valid, and a valid trigger
                // is also required; any other receiver count is invalid.
                if ( m_FeldsparWBDIFReceiver != null &&  m_FeldsparWBDIFReceiver.Count == 2) 
                { 
                    for ( int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++ )
                    {
                        if ( !m_FeldsparWBDIFReceiver[i].ValidHardware ) 
                        {
                            return false;
                        }
                    }

                    if ( m_FeldsparWBDIFTrigger != null ) 
                    {
                        return m_FeldsparWBDIFTrigger.ValidHardware;
                    }
                }
                    
                return false;
            }
        }

        /// Binds hardware objects
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            ReBind(hwMgr);

            m_OverloadDetector =
                hwMgr.GetHardware("FeldsparWBDIFOverloadDetector")
                as FeldsparWBDIFOverloadDetector;
        }

        /// May be used for rebinding and looking up other hardware
        /// Will return false after rebind is complete
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_FeldsparWBDIFReceiver =
                hwMgr.GetHardwareList<FeldsparWBDIFReceiver>("FeldsparWBDIFReceiver");

            m_FeldsparWBDIFTrigger =
                hwMgr.GetHardware("FeldsparWBDIFDualTrigger")
                as FeldsparWBDIFTrigger;

            // The receiver list is reversed after lookup, so index 0 is the receiver the hardware
            // manager returned last; PreviewSetupData, the merged-buffer index and the sample rate
            // all depend on this order.
            m_FeldsparWBDIFReceiver.Reverse();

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
            // Unlike the single generator, no bandwidth limit is checked here.
            if (config.SacqReqType == SacqReqTypes.ADCAcq && config.IFType == IFTypes.ifABSOLUTE_FREQ)
            {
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

            // Only the first receiver previews the setup; both receivers are configured from the
            // same config in LateConfigure.
            m_FeldsparWBDIFReceiver[0].PreviewSetupReceiver(adcConfig, adcResult);

            adcResult.ActualIFType = IFTypes.ifABSOLUTE_FREQ;
            adcResult.ActualVideoDecimation = 1;
            // Marks the result as holding data from both receivers, so the signal buffer is
            // expected to be a merged buffer.
            adcResult.IsDualAcquisition = true;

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
                m_Config = (SacqADCConfig)config;
                m_Result = (SacqADCResult)result;
            }
            catch( InvalidCastException )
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
            for( int i = 0;i < m_FeldsparWBDIFReceiver.Count; i++)
            {
                // Receivers are set up in list order, and the first failure stops the loop, so
                // later receivers are not configured.
                if( !m_FeldsparWBDIFReceiver[i].SetupReceiver(m_Config) )
                {
                    return false;
                }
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

            // The trigger mode is forced to immediate internal, overriding the request.
            m_Config.TriggerConfig.TriggerMode = Agilent.Physics.TriggerModeEnum.ImmediateInternal;

            if ((m_Config.TriggerConfig.TriggerType == TriggerType.Video))
            {
                if (m_Config.TriggerConfig.InternalFreeRun)
                {
                    // no need to do a first Acq
                    m_Config.TriggerConfig.IsFirstAcquisition = false;
                }
            }

            if ( m_Config != null && m_FeldsparWBDIFTrigger != null &&
                 m_FeldsparWBDIFTrigger.SetupTrigger(m_Config.TriggerConfig, simpleTriggerAcqNumber, abortHandler))
            {
                // clear any pending acqs already there?
                for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                    m_FeldsparWBDIFReceiver[i].Start(true);
                }

                returnCode = SacqReturnCODE.sacqReturnOK;
            }
            return returnCode;
        }

        /// ArmTrigger
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            int simpleTriggerAcqNumber = 0;
            if(m_FeldsparWBDIFTrigger.ArmTrigger(m_Config.TriggerConfig, simpleTriggerAcqNumber, abortHandler))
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
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool success = true;
            int[] offsetArray = new int[2];

            // lets extract the data from acq
            if ((m_Config != null) && (m_Result != null))
            {
                // The signal data is expected to be a merged buffer that holds a separate buffer
                // per receiver.
                IMergedDataBuffer iub = ((Signal)m_Result.Signal).Data as IMergedDataBuffer;

                for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                    // Selecting the active buffer before each read sends receiver i into buffer i
                    // + 1.
                    iub.ActiveBuffer = (uint)(i + 1); // HADES index is 1-based
                    // Each pass combines its overload flag with the earlier ones, so an overload
                    // on any receiver reaches PostAcquire.
                    m_Result.ADCOverRange = m_FeldsparWBDIFReceiver[i].GetADCData(m_Result, abortHandler) || (i > 0 && m_Result.ADCOverRange);
                    // The sample-count offset of each receiver is logged to compare their
                    // alignment; offsetArray holds two entries, matching the two receivers
                    // ValidHardware requires.
                    offsetArray[i] = m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RxFpga.Meas0SampCnt.Read();
                }
            }

            Trace.WriteLine(string.Format("Sample offsets {0:d} {1:d}", offsetArray[0], offsetArray[1]));

            m_Result.AcquiredPoints = m_Config.AcquisitionPoints;
            // The period is taken from the first receiver only, so both are assumed to run at one
            // rate, e.g. 100e6 gives 5 ns.
            m_Result.ActualSamplePeriod = 1.0 / (m_FeldsparWBDIFReceiver[0].ReceiverApi.GetSampleRate(0) * 2);
            m_Result.ActualIFType = IFTypes.ifABSOLUTE_FREQ;
            m_Result.Signal.SamplePeriod = m_Result.ActualSamplePeriod;
            m_Result.Signal.ScaleValue = 1.0;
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
                for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                    // Each receiver is stopped and cleaned up in turn before the shared trigger is
                    // shut down.
                    m_FeldsparWBDIFReceiver[i].Stop();
                    m_FeldsparWBDIFReceiver[i].CleanUpAcquisition();
                }
            }

            if (m_FeldsparWBDIFTrigger != null)
            {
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
                // Reports the overload flag combined over all receiver reads.
                m_OverloadDetector.ReportAdcOverloadStatus(m_Result.ADCOverRange);
            }

            return true;
        }
        #endregion
    }
}
