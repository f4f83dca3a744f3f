/*
 * Picks a trigger route for each requested trigger source on the Feldspar receiver and sets up the
 * receiver trigger, the Toronado trigger, or both. SetupTrigger switches on TriggerType and stores
 * the chosen TriggerControlRoute in the caller's SacqTriggerConfig. On Toronado routes it sets the
 * receiver for an external trigger and hands the same config to the Toronado setup. Receiver-only
 * routes always report success, while Toronado routes report the Toronado result.
 * AlternateRunEvent passes straight through to the receiver trigger object.
 */
using System;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;


namespace HADS.SigAcq
{
    public class FeldsparWBDIFTrigger : FeldsparTriggerBase
    {
        /// <summary>
        /// There is no backing field here, so every get and set goes to m_RxTrig.
        /// </summary>
        public ReceiverEvents AlternateRunEvent
        {
            get { return m_RxTrig.AlternateRunEvent; }
            set { m_RxTrig.AlternateRunEvent = value; }
        }

        /// <summary>
        /// If m_ValidHardware is false, nothing is configured, trigConfig is untouched and true is
        /// returned.
        /// </summary>
        public override bool SetupTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle)
        {
            bool success = true;

            if (m_ValidHardware)
            {
                switch (trigConfig.TriggerType)
                {
                    case Agilent.Physics.TriggerSource.Toronado1Trigger1:
                    case Agilent.Physics.TriggerSource.Toronado1Trigger2:
                        // The two Toronado1 sources use the synchronized ToronadoTrigger route,
                        // while the front-panel and external-mixer sources below use
                        // ToronadoTriggerNoSync.
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                        success = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        break;
                    case Agilent.Physics.TriggerSource.FrontPanelExternalTrigInput:
                    case Agilent.Physics.TriggerSource.ExternalMixerNvStore:
                    case Agilent.Physics.TriggerSource.ExternalMixerNvStore2:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                        success = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        break;
                    case Agilent.Physics.TriggerSource.IFPowerLevel:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        // The level is converted in place as 10^((L-10)/20), so -10 becomes 10^-1
                        // = 0.1 and 30 becomes 10. On return TriggerLevel therefore holds the
                        // converted value, not the caller's input.
                        trigConfig.TriggerLevel = Math.Pow(10, (trigConfig.TriggerLevel - 10) / 20);
                        // The receiver is set up as IFMagnitude and the type is restored after, so
                        // the caller's config still reads IFPowerLevel.
                        trigConfig.TriggerType = Agilent.Physics.TriggerSource.IFMagnitude;
                        m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                        trigConfig.TriggerType = Agilent.Physics.TriggerSource.IFPowerLevel;
                        success = true;
                        break;
                    case Agilent.Physics.TriggerSource.External:
                    case Agilent.Physics.TriggerSource.None:
                    case Agilent.Physics.TriggerSource.LevelSA:
                        // Free run applies only to None with InternalFreeRun; External and LevelSA
                        // always go through Toronado.
                        if (trigConfig.InternalFreeRun && (trigConfig.TriggerType == Agilent.Physics.TriggerSource.None))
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
                    case Agilent.Physics.TriggerSource.ExternalMonotonicRamp:
                        // The ramp uses the unsynchronized route with the trigger slope inverted.
                        // Toronado is configured before the receiver, and only the Toronado result
                        // is returned.
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;
                        trigConfig.TriggerSlopeInvert = true; 
                        success = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                        break;
                        
                    default:
                        // Unlisted sources fall back to a receiver-only internal trigger and
                        // report true.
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
