/*
 * Concrete router that turns a requested output type into Toronado router enable and mux settings
 * for each of two outputs. SweepStart selects CpuOut. SweepEnd depends on the source stored for
 * that output. An unset source selects the internal sweep. Sync sources claim a shared card-cage
 * line and a gate from SharedTriggerManager and program DifTrigger. Other sources claim only a
 * gate and route the source itself through DifTrigger. A type that does not enable the output
 * releases that output's line and gate. All of this is skipped unless Bind found the Toronado
 * router, DifTrigger and the receiver wrapper.
 */
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.CommonBaseband.HWControl;
using HADS.SigAcq;

namespace HADS
{
    public class FeldsparTriggerOutRouter : ExternalToronadoTrigOutRouter
    {
        /// <summary>
        /// Hardware name that ReBind looks up to find the ReceiverApiWrapper.
        /// </summary>
        public string RxApiWrapper;
        /// <summary>
        /// Identities under which each output claims shared resources. If both held the same
        /// string, the manager would give both outputs the same line and gate, because a repeat
        /// request by a holder returns the slot it already has.
        /// </summary>
        public string m_requestID1;
        public string m_requestID2;

        protected LogicalMeasHW m_ToronadoTrigger;
        protected ReceiverApiWrapper m_RxApi;
        /// <summary>
        /// Set only by Bind. While it is false, both output setters ignore every value.
        /// </summary>
        protected bool m_ValidHardware = false;

        public override TriggerOutType Trigger1Out
        {
            set
            {
                // The shutdown hook is called first with the line held from the previous setting.
                // The enable is written next, and the mux is changed afterwards, only on the
                // enabled paths.
                if (m_ValidHardware == true)
                {
                    // Cleanup old trig out
                    ShutdownRxTrigOut(m_scctTrigOut1);
                    bool triggerOutEnable = MapTriggerOutTypeToTriggerOutEnable(value);
                    // For enabled types the enable stays on even if a later resource request
                    // fails.
                    this.m_ToronadoTriggerOutRouter.EnableTrigger1Out = triggerOutEnable;
                    if (triggerOutEnable == true)
                    {
                        switch (value)
                        {
                            case TriggerOutType.SweepStart:
                                {
                                    m_ToronadoTriggerOutRouter.Trig1OutputMux = TriggerOutRouter.TrigOutputMux.CpuOut;
                                    break;
                                }

                            case TriggerOutType.SweepEnd:
                                {
                                    // Worked cases: source ExtTrig1 reaches the default branch,
                                    // claims a gate (say GATE_ARM), programs the ExtTrig1 selector
                                    // on the arm signal and sets the mux to GateArmNotSynched.
                                    // Source DSYNCin also claims a line and programs DifTrigger
                                    // with that line's index, 3 or 4.
                                    switch (m_Trigger1Source)
                                    {
                                        case TriggerSource.TriggerUnknown:
                                            {
                                                // Trigger1 hasn't been setup.  point hardware at internal.
                                                m_ToronadoTriggerOutRouter.Trig1OutputMux = TriggerOutRouter.TrigOutputMux.IntSwp;
                                                break;
                                            }

                                        case TriggerSource.DSYNCin:
                                        case TriggerSource.BPSYNCin:
                                            {
                                                // The line is claimed under m_requestID1, the same
                                                // ID the disable path uses to release it.
                                                m_scctTrigOut1 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID1);
                                                m_gateTrigOut1 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID1);
                                                // If either claim comes back UNKNOWN the mux is left
                                                // as it was. Whatever was claimed stays in the
                                                // fields, so the next disable releases it.
                                                if ((m_scctTrigOut1 == SharedCardCageTrigger.UNKNOWN) ||
                                                     (m_gateTrigOut1 == Agilent.Physics.ExtTrigOutGate.UNKNOWN))
                                                {
                                                    break;
                                                }

                                                // We have all of our required resources.  Setup
                                                SetupDifTrigger(m_scctTrigOut1, m_gateTrigOut1);
                                                // Change the o/p mux.
                                                m_ToronadoTriggerOutRouter.Trig1OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut1);
                                                break;
                                            }

                                        // Same as the sync sources, except the SetupRxTrigOut hook
                                        // runs first with the claimed line and the source.
                                        case TriggerSource.Video:
                                            {
                                                m_scctTrigOut1 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID1);
                                                m_gateTrigOut1 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID1);
                                                if ((m_scctTrigOut1 == SharedCardCageTrigger.UNKNOWN) ||
                                                     (m_gateTrigOut1 == Agilent.Physics.ExtTrigOutGate.UNKNOWN))
                                                {
                                                    break;
                                                }
                                                // We have all of our required resources.  Setup.
                                                SetupRxTrigOut(m_scctTrigOut1, m_Trigger1Source);
                                                SetupDifTrigger(m_scctTrigOut1, m_gateTrigOut1);
                                                // Change the o/p mux.
                                                m_ToronadoTriggerOutRouter.Trig1OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut1);
                                                break;
                                            }

                                        // Only a gate is claimed here, so m_scctTrigOut1 keeps
                                        // whatever line it held before.
                                        default:
                                            {
                                                // Need to route external trig or line into Dif Trigger.
                                                m_gateTrigOut1 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID1);
                                                if (m_gateTrigOut1 == Agilent.Physics.ExtTrigOutGate.UNKNOWN)
                                                {
                                                    break;
                                                }
                                                SetupDifTrigger(m_Trigger1Source, m_gateTrigOut1);
                                                m_ToronadoTriggerOutRouter.Trig1OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut1);
                                                break;
                                            }
                                    }
                                    break;
                                }

                            // MeasPulseEnd also enables the output but lands here, so only the
                            // enable changes and the mux keeps its previous setting.
                            default:
                                {
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // If trigOutput isn't enable always release the trigOut resources.
                        m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(m_requestID1, m_scctTrigOut1);
                        // The manager ignores UNKNOWN and slots held under another name, so
                        // releasing for an output that never claimed anything has no effect.
                        m_SharedTrigMgr.ReleaseExtTrigOutGate(m_requestID1, m_gateTrigOut1);
                    }
                }
            }
        }

        public override TriggerOutType Trigger2Out
        {
            set
            {
                if (m_ValidHardware == true)
                {
                    // Cleanup old trig out
                    ShutdownRxTrigOut(m_scctTrigOut2);
                    bool triggerOutEnable = MapTriggerOutTypeToTriggerOutEnable(value);
                    this.m_ToronadoTriggerOutRouter.EnableTrigger2Out = triggerOutEnable;
                    if (triggerOutEnable == true)
                    {
                        switch (value)
                        {
                            case TriggerOutType.SweepStart:
                                {
                                    m_ToronadoTriggerOutRouter.Trig2OutputMux = TriggerOutRouter.TrigOutputMux.CpuOut;
                                    break;
                                }

                            case TriggerOutType.SweepEnd:
                                {
                                    // Output 2 has no Video case. A Video source falls to the
                                    // default branch, claims only a gate, and SetupDifTrigger maps
                                    // Video to Off.
                                    switch (m_Trigger2Source)
                                    {
                                        case TriggerSource.TriggerUnknown:
                                            {
                                                // Trigger2 hasn't been setup.  point hardware at internal.
                                                m_ToronadoTriggerOutRouter.Trig2OutputMux = TriggerOutRouter.TrigOutputMux.IntSwp;
                                                break;
                                            }

                                        case TriggerSource.DSYNCin:
                                        case TriggerSource.BPSYNCin:
                                            {
                                                // As on output 1, this line is claimed under
                                                // m_requestID2.
                                                m_scctTrigOut2 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID2);
                                                m_gateTrigOut2 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID2);
                                                if ((m_scctTrigOut2 == SharedCardCageTrigger.UNKNOWN) ||
                                                     (m_gateTrigOut2 == Agilent.Physics.ExtTrigOutGate.UNKNOWN))
                                                {
                                                    break;
                                                }

                                                // We have all of our required resources.  Setup
                                                SetupDifTrigger(m_scctTrigOut2, m_gateTrigOut2);
                                                // Change the o/p mux.
                                                m_ToronadoTriggerOutRouter.Trig2OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut2);
                                                break;
                                            }

                                        default:
                                            {
                                                // Need to route external trig or line into Dif Trigger.
                                                m_gateTrigOut2 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID2);
                                                if (m_gateTrigOut2 == Agilent.Physics.ExtTrigOutGate.UNKNOWN)
                                                {
                                                    break;
                                                }
                                                SetupDifTrigger(m_Trigger2Source, m_gateTrigOut2);
                                                m_ToronadoTriggerOutRouter.Trig2OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut2);
                                                break;
                                            }
                                    }
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // If trigOutput isn't enable always release the trigOut resources.
                        m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(m_requestID2, m_scctTrigOut2);
                        m_SharedTrigMgr.ReleaseExtTrigOutGate(m_requestID2, m_gateTrigOut2);
                    }
                }
            }
        }

        /// <summary>
        /// base.Bind must run first because the check below reads the router and DifTrigger it
        /// fetches; ReBind then fetches the receiver wrapper.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            ReBind(hwMgr);
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger");

            // All three are required; a missing one leaves m_ValidHardware false and makes both
            // output setters do nothing.
            if ((m_ToronadoTriggerOutRouter != null) &&
                (m_DifTrigger != null) &&
                (m_RxApi != null) 
                )
            {
                m_ValidHardware = true;
            }
            else
            {
                m_ValidHardware = false;
            }
        }


        /// <summary>
        /// Refreshes only the receiver wrapper, by the configured name, and always reports false.
        /// </summary>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            m_RxApi = hardwareManager.GetHardware(RxApiWrapper) as ReceiverApiWrapper;
            return false;
        }

        #region Protected Methods
        /// <summary>
        /// SweepStart, SweepEnd and MeasPulseEnd enable an output. Every other type disables it,
        /// which makes the setter release that output's resources.
        /// </summary>
        protected override bool MapTriggerOutTypeToTriggerOutEnable(Agilent.Physics.TriggerOutType trigOutType)
        {
            bool retVal = false;

            switch (trigOutType)
            {
                case TriggerOutType.SweepStart:
                case TriggerOutType.SweepEnd:
                case TriggerOutType.MeasPulseEnd:
                    {
                        retVal = true;
                        break;
                    }

                default:
                    {
                        retVal = false;
                        break;
                    }
            }
            return retVal;
        }

        /// <summary>
        /// Both hooks are empty in this class. The output setters call them at fixed points, so a
        /// subclass can add receiver-side work there.
        /// </summary>
        protected virtual void SetupRxTrigOut(SharedCardCageTrigger scctTrigOutSel, TriggerSource rxTrigSrc)
        {
        }

        protected virtual void ShutdownRxTrigOut(SharedCardCageTrigger scctTrigOutSel)
        {
        }
        #endregion
    }
}
