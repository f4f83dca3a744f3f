/*
 * This source file contains the Sacq FrequencyCount implementation using the
 * Toronado hardware
 *
 * Toronado
 * ToronadoDigitalIf
 * ToronadoAdcSystem
 * ToronadoTrigger
 * ToronadoGate
 * 
 */

using System;
using Agilent.Physics;
using Agilent.PhysicsServices;

namespace HADS.SigAcq
{
    public class SacqToronadoFreqCountGenerator : SacqFreqCountGenerator
    {
        /// <summary>
        /// 2^31, used to scale the shifted delta-phase field in AutoRetrieval.
        /// </summary>
        public const double CONST_2_31 = 2147483648.0;
        /// <summary>
        /// Upper limit applied to the gate duration in LateConfigure.
        /// </summary>
        public const double MAX_GATE_LENGTH = 0.559;


        #region Protected Properties

        protected ToronadoDigitalIf m_ToronadoDigitalIf;
        protected ToronadoAdcSystem m_ToronadoAdcSystem;
        protected ToronadoTrigger m_ToronadoTrigger;
        protected ToronadoGate m_ToronadoGate;
        protected SAAifSignalRoute m_AifSignalRoute;
        protected OverloadDetector m_OverloadDetector;

        protected SacqFreqCountConfig m_Config;
        protected SacqFreqCountResult m_Result;

        #endregion
        #region Constructor
        /// <summary>
        /// All hardware, config and result references start null until Bind and EarlyConfigure set
        /// them.
        /// </summary>
        public SacqToronadoFreqCountGenerator()
        {
            m_ToronadoDigitalIf = null;
            m_ToronadoAdcSystem = null;
            m_ToronadoTrigger = null;
            m_ToronadoGate = null;
            m_Config = null;
            m_Result = null;
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// True only when both the trigger and the gate report valid hardware and the signal route
        /// was bound.
        /// </summary>
        public override Boolean ValidHardware
        {
            get
            {
                return (m_ToronadoTrigger.ValidHardware &&
                    m_ToronadoGate.ValidHardware &&
                    (null != m_AifSignalRoute));
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // get hardware from hw manager and store it
            base.Bind(hwMgr);
            m_ToronadoDigitalIf = (ToronadoDigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
            m_ToronadoAdcSystem = (ToronadoAdcSystem)hwMgr.GetHardware("ToronadoAdcSystem");
            m_ToronadoTrigger = (ToronadoTrigger)hwMgr.GetHardware("ToronadoTrigger");
            m_ToronadoGate = (ToronadoGate)hwMgr.GetHardware("ToronadoGate");
            m_AifSignalRoute = (SAAifSignalRoute)hwMgr.GetHardware("AifSignalRoute");
            m_OverloadDetector = (OverloadDetector)hwMgr.GetHardware("OverloadDetector");
            m_BusCtrl = (ILBControl)hwMgr.GetHardware("ILBControl");
        }

        /// <summary>
        /// Stores the config and result; a wrong type makes a cast throw, and the method then
        /// reports false. After that it shuts the trigger down with the config's trigger settings
        /// and syncs the bus.
        /// </summary>
        public override Boolean EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            Boolean ret = true;
            try
            {
                // store passed parameters into member variables
                m_Config = (SacqFreqCountConfig)config;
                m_Result = (SacqFreqCountResult)result;
            }
            catch (InvalidCastException)
            {
                // one or both of the parameters aren't the expected type
                ret = false;
            }

            if (m_ToronadoTrigger != null)
            {
                m_ToronadoTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            if (m_BusCtrl != null)
            {
                m_BusCtrl.SyncIo();
            }

            return ret;
        }

        public override Boolean LateConfigure(AbortHandler abortHandler)
        {
            Boolean ret = true;

            // Prefilter compensation is applied only when requested and when both the digital IF
            // and the signal route are bound.
            if ((m_ToronadoDigitalIf != null) && (m_AifSignalRoute != null) && (m_Config.UsePrefilterCompensation))
            {
                m_ToronadoDigitalIf.SetPrefilterCompensation(m_Config.IfBw, m_Config.IfBwType, m_AifSignalRoute.PrefilterBandWidthInHz, m_AifSignalRoute.Prefilter);
            }

            // A DIFInvQ of 2 leaves the hardware InvQ setting as it is; any other value is
            // written.
            if (m_Config.DIFInvQ != 2u)
            {
                m_ToronadoDigitalIf.InvQ = m_Config.DIFInvQ;
            }

            m_ToronadoDigitalIf.VideoDecimation = (uint)m_Config.VideoDecimation;

            // The bandwidth the digital IF reports for this request is stored in the result.
            m_Result.ActualIFBW = m_ToronadoDigitalIf.SetIfBandwidth(m_Config.IfBw, m_Config.IfBwType, m_Config.SacqReqType);

            ToronadoTrigger.TimingConfig timingCfg = new ToronadoTrigger.TimingConfig();
            // Reset first so timing fields not set below keep their reset values.
            timingCfg.Reset();

            timingCfg.SweepLength = 1u;
            timingCfg.BucketLength = 0u;
            timingCfg.CompLagDelay = 0u;
            timingCfg.CompLeadDelay = 0u;

            m_ToronadoDigitalIf.MixMod = 0u;  //restore default mode

            if (!m_ToronadoTrigger.SetupTiming(timingCfg))
            {
                return false;
            }

            if (!m_ToronadoTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler))
            {
                return false;
            }

            // If-the-gate-is-extremely-short-and-IF-BW-is-narrow ==> 
            // -- wait some amount of time before finishing up configuration

            double gateSettleTime = 0.15 / m_Config.IfBw;
            // The gate is held to at least 0.15 / IfBw and at most MAX_GATE_LENGTH. With IfBw 1
            // kHz, a 50 µs gate becomes 150 µs, and a 1 s gate becomes 0.559. The limited value is
            // written back into the config, so later readers of GateDuration see it.
            double gateDuration = m_Config.GateConfig.GateDuration;

            if (gateDuration < gateSettleTime)
            {
                gateDuration = gateSettleTime;
            }

            //Trying to use the GateTime > 0.559 will result the fnSTOP
            //happens after the end of Gete signal, due to the restriction of HW
            if (gateDuration > MAX_GATE_LENGTH)
            {
                gateDuration = MAX_GATE_LENGTH;
            }

            m_Config.GateConfig.GateDuration = gateDuration;

            if (!m_ToronadoGate.SetupGate(m_Config.GateConfig))
            {
                return false;
            }
            return ret;
        }

        /// <summary>
        /// Nothing to align; it always returns true.
        /// </summary>
        public override Boolean PreAlign(AbortHandler abortHandler)
        {
            Boolean ret = true;

            return ret;
        }

        /// <summary>
        /// Disables the counter, pulses the clear line and re-enables it so counting restarts from
        /// zero, then arms the overload detector that PostAcquire reads.
        /// </summary>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            // get the ball rolling ...
            m_ToronadoDigitalIf.set_FreqCountEnable(false);
            m_ToronadoDigitalIf.set_FreqCountClear(true);
            m_ToronadoDigitalIf.set_FreqCountClear(false);
            m_ToronadoDigitalIf.set_FreqCountEnable(true);

            // arm the over-range detector
            m_OverloadDetector.Arm();

            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// A failed arm is reported as a trigger failure.
        /// </summary>
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            if (!m_ToronadoTrigger.ArmTrigger(m_Config.TriggerConfig, abortHandler))
            {
                return SacqReturnCODE.sacqReturnTRIGGER_FAILURE;
            }
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Once the trigger is verified, only a gated acquisition with a timer gate source is
        /// accepted; anything else returns sacqReturnSPEC_INVALID, and a failed trigger returns its
        /// own code. It then waits for the gate to end and for the counter to report done, mapping
        /// either failure to sacqReturnTRIGGER_FAILURE.
        /// </summary>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE triggerVerified = m_ToronadoTrigger.VerifyTrigger(m_Config.TriggerConfig, abortHandler);

            if (triggerVerified == SacqReturnCODE.sacqReturnOK)
            {
                // gated-acquisition
                if ((GateMethod.GateMethodOn == m_Config.GateConfig.GateMethod) &&
                    (GateSource.GateSourceTimer == m_Config.GateConfig.GateSource))
                {
                    m_ToronadoGate.EnableGate(m_Config.GateConfig, abortHandler);
                }
                else
                {
                    return SacqReturnCODE.sacqReturnSPEC_INVALID;
                }
            }
            else
            {
                return triggerVerified;
            }

            // WAIT THE GATE IS DONE ...
            if (!m_ToronadoGate.VerifyGateEnd(abortHandler))
            {
                return SacqReturnCODE.sacqReturnTRIGGER_FAILURE;
            }

            // WAIT UNTIL THE COUNTER SAYS WE'RE DONE ...
            if (!m_ToronadoDigitalIf.VerifyCountDone(abortHandler))
            {
                return SacqReturnCODE.sacqReturnTRIGGER_FAILURE;
            }

            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Combines three counter readings into the IF frequency: clock times (zero crossings plus
        /// fractional phase) divided by the count period.
        /// </summary>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            Boolean ret = false;
            double freq = 0;

            // Without a stored config and result the counter is not read and false is returned.
            if ((m_Config != null) && (m_Result != null))
            {
                int zeroCrossCount = m_ToronadoDigitalIf.get_ZeroCrossCount();
                int deltaPhase = m_ToronadoDigitalIf.get_DeltaPhase();
                uint countPeriod = m_ToronadoDigitalIf.get_CountPeriod();
                double clock = ToronadoDigitalIf.SampleClockRate;

                // Frequency Count -- a crazy blend of 32- and 35-bit counters.
                double p32 = (zeroCrossCount << 3) / 8.0;  // 29 bits multiplied by 8 (to get the scales the same)
                // Shifting left and then dividing keeps only the bits that survive the shift,
                // sign-extended: zeroCrossCount becomes its low 29 bits, and deltaPhase its low 17
                // bits scaled by 2^-16, so 0x8000 gives 2^30 / 2^31 = 0.5.
                double p35 = (deltaPhase << 15) / CONST_2_31;           // 16 bits * 2**15 then divided by 2**31 ==> /2**16
                // countPeriod is a uint, so its low 29 bits stay unsigned after the shift.
                double P = (countPeriod << 3) / 8.0;      // 29 bits multiplied by 8 (to get the scales the same)

                // Example: 1000 crossings, phase 0.5 and a period of 4000 give clock * 1000.5 /
                // 4000. A zero period yields infinity or NaN in double division rather than an
                // exception.
                freq = clock * ((p32 + p35) / P);
                m_Result.IFFreqCount = freq;
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Copies the state of the overload detector, armed in SetupTrigger, into the result's
        /// over-range flag.
        /// </summary>
        public override Boolean PostAcquire()
        {
            Boolean ret = true;

            // update the over-range result
            m_OverloadDetector.ReportStatus();
            m_Result.ADCOverRange = m_OverloadDetector.Overloaded;

            return ret;
        }

        public override Boolean FinalPostProcess()
        {
            Boolean ret = true;

            return ret;
        }

        /// <summary>
        /// Each step is skipped when its hardware is null; the counter is disabled and cleared but,
        /// unlike in SetupTrigger, not re-enabled.
        /// </summary>
        public override Boolean DoneWithHw()
        {
            Boolean ret = true;

            // DISABLE the FreqCount hardware ...
            if (m_ToronadoTrigger != null)
            {
                m_ToronadoTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            if (m_ToronadoGate != null)
            {
                m_ToronadoGate.ShutdownGate();
            }

            // DISABLE & CLEAR the FreqCount hardware ...
            if (m_ToronadoDigitalIf != null)
            {
                m_ToronadoDigitalIf.set_FreqCountEnable(false);
                m_ToronadoDigitalIf.set_FreqCountClear(true);
                m_ToronadoDigitalIf.set_FreqCountClear(false);
            }

            return ret;
        }

        /// <summary>
        /// Fills the preview values from the digital IF. A result that is not a SacqFreqCountResult
        /// makes the cast throw and the method return false, as does any exception from the preview
        /// calls.
        /// </summary>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            Boolean ret = true;

            try
            {
                SacqFreqCountResult freqCountResult = (SacqFreqCountResult)result;

                // derive all the preview values from the configuration
                result.ActualIFBW = m_ToronadoDigitalIf.PreviewIfBandwidth(config.IfBw, config.IfBwType);
                result.DecimationRatio = m_ToronadoDigitalIf.PreviewIQDecRate(config.IfBw, config.IfBwType, config.VideoDecimation);
                result.IfBwDelay = m_ToronadoDigitalIf.PreviewIfBwDelay(config.IfBw, config.IfBwType, SacqCaptureSELECT.sacqFreqCountcapture);
            }
            catch (Exception)
            {
                // one or both of the parameters aren't the expected type
                ret = false;
            }

            return ret;
        }
        #endregion
    }
}
