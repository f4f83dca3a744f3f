/*
 * Base class for routers that drive two trigger outputs through a ToronadoTriggerOutRouter and a
 * DifTrigger. Both are fetched by name from the HardwareManager in Bind. It stores the requested
 * trigger source for each output and forwards polarity and measurement start and stop to the
 * Toronado router when that router exists. It also supplies helpers that program a DifTrigger gate
 * signal and pick the output mux that matches a gate. Subclasses decide which output types enable
 * an output and do the routing when Trigger1Out or Trigger2Out is set, so Bind must run before
 * that routing.
 */
using HADS.SigAcq;
using Agilent.Physics;

namespace HADS
{
    public abstract class ExternalToronadoTrigOutRouter : TriggerOutRouter
    {
        /// <summary>
        /// Filled in by Bind from the singleton SharedTriggerManager; subclasses claim and release
        /// shared card-cage lines and gates through it.
        /// </summary>
        protected SharedTriggerManager m_SharedTrigMgr;
        /// <summary>
        /// Card-cage line claimed for an output. The constructor starts it at UNKNOWN, which the
        /// manager's release ignores, so a release before any claim changes nothing.
        /// </summary>
        protected SharedCardCageTrigger m_scctTrigOut1;
        protected SharedCardCageTrigger m_scctTrigOut2;
        /// <summary>
        /// Gate claimed for each output. Only subclasses assign it, after a request, and then pass
        /// it to SetupDifTrigger and MapExtTrigOutGateTypeToTriggerOutMux.
        /// </summary>
        protected ExtTrigOutGate m_gateTrigOut1;
        protected ExtTrigOutGate m_gateTrigOut2;
        protected DifTrigger m_DifTrigger;
        /// <summary>
        /// Fetched in Bind with an as-cast, so it is null when no hardware of that name and type
        /// exists; the polarity and start/stop members check for null before forwarding.
        /// </summary>
        protected ToronadoTriggerOutRouter m_ToronadoTriggerOutRouter;
        /// <summary>
        /// Only stored here. Subclasses read it when an output is set to SweepEnd, so the source
        /// has to be set before the output type for the routing to use it.
        /// </summary>
        protected TriggerSource m_Trigger1Source;
        protected TriggerSource m_Trigger2Source;

        public override TriggerOutType Trigger1Out
        {
            // Does nothing in this class; concrete routers override both output setters with the
            // real routing.
            set
            {
            }
        }

        public override TriggerOutType Trigger2Out
        {
            set
            {
            }
        }

        public override TriggerSource Trigger1Source
        {
            get
            {
                return m_Trigger1Source;
            }
            set
            {
                m_Trigger1Source = value;
            }
        }

        public override TriggerSource Trigger2Source
        {
            get
            {
                return m_Trigger2Source;
            }
            set
            {
                m_Trigger2Source = value;
            }
        }

        public override Agilent.Physics.TriggerOutPolarity Trigger1OutPolarity
        {
            get
            {
                // With no Toronado router bound, the getter returns a default-constructed polarity
                // rather than failing.
                TriggerOutPolarity retVal = new TriggerOutPolarity();
                if (m_ToronadoTriggerOutRouter != null)
                {
                    retVal = this.m_ToronadoTriggerOutRouter.Trigger1OutPolarity;
                }
                return retVal;
            }
            set
            {
                // Without a bound router the new polarity is dropped and is not kept for later.
                if (m_ToronadoTriggerOutRouter != null)
                {
                    m_ToronadoTriggerOutRouter.Trigger1OutPolarity = value;
                }
            }
        }

        public override Agilent.Physics.TriggerOutPolarity Trigger2OutPolarity
        {
            get
            {
                TriggerOutPolarity retVal = new Agilent.Physics.TriggerOutPolarity();
                if (m_ToronadoTriggerOutRouter != null)
                {
                    retVal = m_ToronadoTriggerOutRouter.Trigger2OutPolarity;
                }
                return retVal;
            }
            set
            {
                if (m_ToronadoTriggerOutRouter != null)
                {
                    m_ToronadoTriggerOutRouter.Trigger2OutPolarity = value;
                }
            }
        }

        // Default Constructor
        public ExternalToronadoTrigOutRouter()
        {
            m_Trigger1Source = TriggerSource.TriggerUnknown;
            m_Trigger2Source = TriggerSource.TriggerUnknown;
            m_scctTrigOut1 = SharedCardCageTrigger.UNKNOWN;
            m_scctTrigOut2 = SharedCardCageTrigger.UNKNOWN;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The as-casts leave these fields null when the named hardware is missing or of
            // another type. SetupDifTrigger dereferences m_DifTrigger without a check, so callers
            // need it bound.
            m_DifTrigger = hwMgr.GetHardware("DifTrigger") as DifTrigger;
            m_ToronadoTriggerOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as ToronadoTriggerOutRouter;
            m_SharedTrigMgr = SharedTriggerManager.Instance;

        }

        public override void MeasuringStarted()
        {
            if (m_ToronadoTriggerOutRouter != null)
            {
                m_ToronadoTriggerOutRouter.MeasuringStarted();
            }
        }

        public override void MeasuringStopped()
        {
            if (m_ToronadoTriggerOutRouter != null)
            {
                m_ToronadoTriggerOutRouter.MeasuringStopped();
            }
        }

        protected void SetupDifTrigger(SharedCardCageTrigger trig, ExtTrigOutGate gate)
        {
            // Lines map to DifTrigger indices: TRIG_1 gives 3, TRIG_2 gives 4, and any other
            // value, UNKNOWN included, leaves 0.
            ushort index = 0;
            // Following values are all hardcoded no longer used.
            byte polarity = 0;
            ushort phaseDly = 0;
            byte stretch = 0;

            switch (trig)
            {
                case SharedCardCageTrigger.TRIG_1:
                    index = 3;
                    break;

                case SharedCardCageTrigger.TRIG_2:
                    index = 4;
                    break;

                default:
                    break;
            }

            // The gate picks which DifTrigger signal is programmed. For example, TRIG_2 with
            // GATE_TRIG calls SetupGateTrigSignal(4, 0, 0, 0). Any other gate, UNKNOWN included,
            // programs nothing.
            switch (gate)
            {
                case ExtTrigOutGate.GATE_ARM:
                    m_DifTrigger.SetupGateArmSignal(index, polarity, phaseDly, stretch);
                    break;

                case ExtTrigOutGate.GATE_TRIG:
                    m_DifTrigger.SetupGateTrigSignal(index, polarity, phaseDly, stretch);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Overload for a trigger source rather than a card-cage line: the source becomes a
        /// DifTrigMux selector, cast to ushort, and is written to the chosen gate signal the same
        /// way.
        /// </summary>
        protected void SetupDifTrigger(TriggerSource trig, ExtTrigOutGate gate)
        {
            // Following values are all hardcoded no longer used.
            byte polarity = 0;
            ushort phaseDly = 0;
            byte stretch = 0;
            DifTrigger.DifTrigMux index = DifTrigger.DifTrigMux.Off;

            // Switch Out different buses.
            switch (trig)
            {
                case TriggerSource.ExtTrig1:
                    index = DifTrigger.DifTrigMux.ExtTrig1;
                    break;

                case TriggerSource.ExtTrig2:
                    index = DifTrigger.DifTrigMux.ExtTrig2;
                    break;

                case TriggerSource.TriggerIn:
                    index = DifTrigger.DifTrigMux.CardTrig1;
                    break;

                case TriggerSource.TrigIn2:
                    index = DifTrigger.DifTrigMux.CardTrig2;
                    break;

                case TriggerSource.Line:
                    index = DifTrigger.DifTrigMux.LineTrig;
                    break;

                // Sources without a case here, such as Video, DSYNCin or TriggerUnknown, select
                // Off.
                default:
                    index = DifTrigger.DifTrigMux.Off;
                    break;
            }

            switch (gate)
            {
                case ExtTrigOutGate.GATE_ARM:
                    m_DifTrigger.SetupGateArmSignal((ushort)index, polarity, phaseDly, stretch);
                    break;

                case ExtTrigOutGate.GATE_TRIG:
                    m_DifTrigger.SetupGateTrigSignal((ushort)index, polarity, phaseDly, stretch);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Picks the mux setting that carries a gate's signal: GATE_ARM gives GateArmNotSynched,
        /// GATE_TRIG gives GateTrigNotSynched, and anything else falls back to GateArmNotSynched.
        /// The SweepArm initial value is therefore never returned.
        /// </summary>
        protected TriggerOutRouter.TrigOutputMux MapExtTrigOutGateTypeToTriggerOutMux(ExtTrigOutGate gate)
        {
            TriggerOutRouter.TrigOutputMux retVal = TriggerOutRouter.TrigOutputMux.SweepArm;
            switch (gate)
            {
                case ExtTrigOutGate.GATE_ARM:
                    {
                        retVal = TriggerOutRouter.TrigOutputMux.GateArmNotSynched;
                        break;
                    }
                case ExtTrigOutGate.GATE_TRIG:
                    {
                        retVal = TriggerOutRouter.TrigOutputMux.GateTrigNotSynched;
                        break;
                    }
                default:
                    {
                        retVal = TriggerOutRouter.TrigOutputMux.GateArmNotSynched;
                        break;
                    }
            }
            return retVal;
        }

        /// <summary>
        /// Each concrete router says here which output types switch the physical output on; the
        /// output setters use the result to choose between routing and releasing resources.
        /// </summary>
        protected abstract bool MapTriggerOutTypeToTriggerOutEnable(Agilent.Physics.TriggerOutType arg);

    }
}
