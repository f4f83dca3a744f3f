/*
 * Picks a trigger route for each requested trigger source and sets up the receiver trigger, the
 * Toronado trigger, or both. The chosen route is written back into the caller's SacqTriggerConfig,
 * along with the other fields each case derives. The override differs from FeldsparWBDIFTrigger in
 * three places: front-panel and external-mixer sources take the synchronized ToronadoTrigger
 * route, IF power is read from UserTriggerLevel, and the monotonic ramp uses the receiver route
 * with a forced arm.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics;

namespace HADS.SigAcq
{
	using Physics = Agilent.Physics;
    public class FeldsparWBDIFRealTimeSATrigger : FeldsparWBDIFTrigger
    {
        /// <summary>
        /// If m_ValidHardware is false, trigConfig is left untouched and true is returned.
        /// Otherwise Toronado paths return the Toronado setup result and receiver-only paths return
        /// true, since the receiver setup results are never read.
        /// </summary>
        public override bool SetupTrigger(SacqTriggerConfig trigConfig, int rxChan, Physics.AbortHandler abortHandle)
        {
            bool success = true;
            
            if (m_ValidHardware)
            {
                switch (trigConfig.TriggerType)
                {
                    case Physics.TriggerSource.Toronado1Trigger1:
                    case Physics.TriggerSource.Toronado1Trigger2:
                    case Physics.TriggerSource.FrontPanelExternalTrigInput:
                    case Physics.TriggerSource.ExternalMixerNvStore:
                    case Physics.TriggerSource.ExternalMixerNvStore2:
                        // The receiver is set for an external trigger before the Toronado trigger
                        // gets the same config, so both see the route chosen here.
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan,abortHandle);
                        success = m_ToronadoTrigger.SetupTrigger(trigConfig,abortHandle);   
                        break;
                    case Agilent.Physics.TriggerSource.External:
                    case Agilent.Physics.TriggerSource.None:
                    case Agilent.Physics.TriggerSource.LevelSA:
                        // Only None with InternalFreeRun set runs free on the receiver; External
                        // and LevelSA always take the Toronado path whatever InternalFreeRun says.
                        if ((trigConfig.TriggerType == Agilent.Physics.TriggerSource.None) && trigConfig.InternalFreeRun)
                        {
                            trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                            m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                            success = true;
                        }
                        else
                        {
                            trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                            m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                            success = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);                            
                        }
                        break;
                    case Physics.TriggerSource.IFPowerLevel:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        // The user level L is converted as 10^((L-10)/20), so -10 gives 10^-1 =
                        // 0.1 and 30 gives 10^1 = 10. The input is read from UserTriggerLevel, so
                        // calling again yields the same TriggerLevel.
                        trigConfig.TriggerLevel = Math.Pow(10, (trigConfig.UserTriggerLevel - 10) / 20);
                        // The receiver is configured as IFMagnitude and the type is set back
                        // afterwards, so the caller's config still reads IFPowerLevel.
                        trigConfig.TriggerType = Physics.TriggerSource.IFMagnitude;
                        m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                        trigConfig.TriggerType = Physics.TriggerSource.IFPowerLevel;
                        success = true;
                        break;
                    case Agilent.Physics.TriggerSource.ExternalMonotonicRamp:
                        //Toronado does not support the trigger input for all hardware variants, even though,
                        //it is the best solution and may just work. Hence, configure the trigger input where
                        //it is supported.

                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        // Arming is forced here, and the receiver route is kept even though the
                        // Toronado trigger is also configured.
                        trigConfig.ForceTriggerArm = true;

                        // Unlike the other cases, Toronado is set up before the receiver, and only
                        // its result is returned.
                        success = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                        break;
                    default:
                        // Any source not listed above falls back to a receiver-only internal
                        // trigger and reports success.
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                        success = true;
                        break;
                }                     
            }

            return (success);
        }
    }
}
