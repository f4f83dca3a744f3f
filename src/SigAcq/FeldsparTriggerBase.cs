using System;

using Agilent.Physics;
using Agilent.Physics.NativeWrapper;

namespace HADS.SigAcq
{
    /// <summary>
    /// Base of the triggers of the Feldspar receiver families. Each acquisition trigger runs on two
    /// pieces of hardware: the receiver trigger (FeldsparReceiverTrigger), which starts the capture
    /// of a receiver channel, and the Toronado trigger, which handles the external and swept
    /// triggers and passes them to the receiver's external trigger input. The derived class picks,
    /// per trigger source, which of the two controls the acquisition (TriggerControlRoute); this
    /// class arms, verifies and shuts down both along that route.
    /// </summary>
    public class FeldsparTriggerBase : LogicalMeasHW
    {
        /// <summary>Name of the receiver trigger LHWO (set from the hardware description).</summary>
        public string ReceiverTriggerName;

        /// <summary>Name of the Toronado trigger LHWO (set from the hardware description).</summary>
        public string ToronadoTriggerName;

        protected FeldsparReceiverTrigger m_RxTrig;
        protected ToronadoTrigger m_ToronadoTrigger;

        /// <summary>True once both the receiver trigger and the Toronado trigger are bound.</summary>
        protected bool m_ValidHardware;

        public bool ValidHardware
        {
            get { return m_ValidHardware; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            m_RxTrig = hwMgr.GetHardware(ReceiverTriggerName) as FeldsparReceiverTrigger;
            m_ToronadoTrigger = hwMgr.GetHardware(ToronadoTriggerName) as ToronadoTrigger;
            m_ValidHardware = (m_RxTrig != null) && (m_ToronadoTrigger != null);
        }

        /// <summary>
        /// Sets the trigger up on the receiver channel rxChan; the derived classes choose the route.
        /// The base has no route of its own and sets up nothing.
        /// </summary>
        public virtual bool SetupTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle)
        {
            return true;
        }

        /// <summary>Sets up the sweep timing of the Toronado trigger.</summary>
        public bool SetupTiming(ToronadoTrigger.TimingConfig config)
        {
            return m_ToronadoTrigger.SetupTiming(config);
        }

        /// <summary>
        /// Waits for the hardware to settle and arms the receiver channel chanIdx (-1 arms none).
        /// </summary>
        public SacqReturnCODE WaitForSettled(SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx)
        {
            return m_RxTrig.WaitForSettle(trigConfig, abortHandler, chanIdx);
        }

        /// <summary>
        /// Arms the receiver channel and waits until it waits for its trigger; then, when the
        /// Toronado trigger controls the acquisition, arms the Toronado trigger, which feeds the
        /// receiver's external trigger input. False when either fails.
        /// </summary>
        public virtual bool ArmTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
            if (m_RxTrig.VerifyTriggerArm(trigConfig, abortHandler, chanIdx) != SacqReturnCODE.sacqReturnOK)
            {
                return false;
            }

            if (IsToronadoRoute(trigConfig))
            {
                return m_ToronadoTrigger.ArmTrigger(trigConfig, abortHandler);
            }

            return true;
        }

        /// <summary>
        /// Waits for the trigger: first for the Toronado trigger when it controls the acquisition,
        /// then for the receiver channel to start its capture, for at most the auto-trigger time
        /// (without end when it is 0). When that time passes the receiver channel is forced to
        /// trigger, and the result is sacqReturnAUTOTRIGGERED.
        /// </summary>
        public virtual SacqReturnCODE VerifyTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
            SacqReturnCODE ret = SacqReturnCODE.sacqReturnOK;

            if (IsToronadoRoute(trigConfig))
            {
                ret = m_ToronadoTrigger.VerifyTrigger(trigConfig, abortHandler);
                if (ret != SacqReturnCODE.sacqReturnOK && ret != SacqReturnCODE.sacqReturnAUTOTRIGGERED)
                {
                    return ret;
                }
            }

            int msTimeout = (trigConfig.AutoTrigger > 0.0)
                ? Math.Max(1, (int)(trigConfig.AutoTrigger * 1000.0))
                : NativeDefinitions.Win32ApiConstants.Infinite;

            SacqReturnCODE rxRet = m_RxTrig.VerifyTrigger(abortHandler, chanIdx, msTimeout);
            if (rxRet == SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT && trigConfig.AutoTrigger > 0.0)
            {
                m_RxTrig.ForceTrigger(chanIdx);
                rxRet = m_RxTrig.VerifyTrigger(abortHandler, chanIdx, msTimeout);
                if (rxRet == SacqReturnCODE.sacqReturnOK)
                {
                    rxRet = SacqReturnCODE.sacqReturnAUTOTRIGGERED;
                }
            }

            return (rxRet == SacqReturnCODE.sacqReturnOK) ? ret : rxRet;
        }

        /// <summary>Stops the receiver trigger and shuts the Toronado trigger down.</summary>
        public virtual bool ShutdownTrigger(SacqTriggerConfig trigConfig)
        {
            m_RxTrig.ShutdownTrigger();
            return m_ToronadoTrigger.ShutdownTrigger(trigConfig);
        }

        /// <summary>The part of the trigger delay the receiver's delay register could not hold, in seconds.</summary>
        public double GetTriggerDelayRemainderInSecs(int chanIdx)
        {
            return m_RxTrig.GetTriggerDelayRemainderInSecs(chanIdx);
        }

        /// <summary>True when the Toronado trigger controls the acquisition.</summary>
        private static bool IsToronadoRoute(SacqTriggerConfig trigConfig)
        {
            return trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger
                || trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync
                || trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
        }

        /// <summary>
        /// Shuts the trigger down; with stopReceiver false only the Toronado trigger is shut down
        /// and the receiver trigger (which stops the receiver) is left running, as between the
        /// loops of a repeated acquisition.
        /// </summary>
        public virtual bool ShutdownTrigger(SacqTriggerConfig trigConfig, bool stopReceiver)
        {
            if (stopReceiver)
            {
                return ShutdownTrigger(trigConfig);
            }
            return m_ToronadoTrigger.ShutdownTrigger(trigConfig);
        }
    }
}
