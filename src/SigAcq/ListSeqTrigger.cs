/*
 * Plans and programs trigger routing for list-sequence acquisitions. SetupRxExtTrigRoute walks the
 * sequence once and gives each distinct external-type source the next of up to three receiver
 * trigger inputs, in order of first appearance. For each one it programs a DIF output signal and a
 * select latch. SetupReceiverTrigger then programs each acquisition's receiver and looks up those
 * assignments through GetRxExtTrigLine, so SetupRxExtTrigRoute must run first. The card IF burst
 * path requests a shared card-cage trigger line, which ShutdownTrigger releases. ShutdownTrigger
 * also disables trigger output 2 if SetupT2InternalTrigOutput routed it. Bind must run before any
 * setup, because it resolves the hardware objects by name.
 */
using System;

using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS.SigGen;


namespace HADS.SigAcq
{
    public class ListSeqTrigger : FeldsparTriggerBase
    {
        /// <summary>
        /// This is the number of distinct external sources one sequence may use, and it equals the
        /// highest RxExtTrigRoute value.
        /// </summary>
        private const int MAX_RX_TRIG_IN = 3;

        // SigGen
        public ManagedLatch ml_RxTrig1Sel;
        public ManagedLatch ml_RxTrig2Sel;
        public ManagedLatch ml_RxTrig3Sel;

        /// <summary>
        /// These are resolved in Bind. Each as-cast leaves the field null if the hardware manager
        /// returns an object of another type.
        /// </summary>
        private SharedTriggerManager m_SharedTrigMgr;
        private T2DifTrigger m_T2DifTrigger;
        private T2Trigger m_T2Trigger;
        private T2TriggerOutRouter m_T2TriggerOutRouter;
        private RFBurstTrigger m_WBBurstTrigger;
        private IFMuxSignalRoute m_IFMuxSignalRoute;

        /// <summary>
        /// This holds the card-cage line returned by SharedTriggerManager for the burst trigger. It
        /// is released in ShutdownTrigger only while m_IsWBBurstTrig is true.
        /// </summary>
        private SharedCardCageTrigger m_WBBurstTrigLine;

        /// <summary>
        /// These record which receiver trigger input the last SetupRxExtTrigRoute gave each source,
        /// and they stay Off for sources the sequence did not use.
        /// </summary>
        private RxExtTrigRoute m_RFBurstTrigRoute;
        private RxExtTrigRoute m_ExtFrontTrigRoute;
        private RxExtTrigRoute m_ExtRearTrigRoute;
        private RxExtTrigRoute m_CRFSourceTrigRoute;
        /// <summary>
        /// This is true while trigger output 2 is routed, so that ShutdownTrigger knows to disable
        /// it.
        /// </summary>
        private bool m_InternalTrigOutRouted;
        private RxExtTrigRoute m_WBBurstTrigRoute;

        /// <summary>
        /// This becomes true only when the burst setup obtained CT01 or CT02, and it gates both the
        /// release in ShutdownTrigger and ClearWBBurstTrigger.
        /// </summary>
        private bool m_IsWBBurstTrig;


        /// <summary>
        /// m_WBBurstTrigRoute is not set here, but an enum field defaults to 0, which is Off.
        /// </summary>
        public ListSeqTrigger()
        {
            m_IsWBBurstTrig = false;
            m_RFBurstTrigRoute = RxExtTrigRoute.Off;
            m_ExtFrontTrigRoute = RxExtTrigRoute.Off;
            m_ExtRearTrigRoute = RxExtTrigRoute.Off;
            m_CRFSourceTrigRoute = RxExtTrigRoute.Off;
        }


        /// <summary>
        /// m_T2Trigger is the inherited Toronado trigger cast to T2Trigger. If it is another type,
        /// the field is null and SetupTrigger will throw when it dereferences it.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // SigGen
            ml_RxTrig1Sel.Bind(hwMgr);
            ml_RxTrig2Sel.Bind(hwMgr);
            ml_RxTrig3Sel.Bind(hwMgr);

            m_SharedTrigMgr = SharedTriggerManager.Instance;
            m_T2DifTrigger = hwMgr.GetHardware("DifTrigger") as T2DifTrigger;
            m_T2TriggerOutRouter = hwMgr.GetHardware("FeldsparT2TriggerOutRouter") as T2TriggerOutRouter;
            m_WBBurstTrigger = hwMgr.GetHardware("RFBurstTrigger") as RFBurstTrigger;
            m_IFMuxSignalRoute = hwMgr.GetHardware("IFMuxSignalRoute") as IFMuxSignalRoute;
            
            m_T2Trigger = m_ToronadoTrigger as T2Trigger;
        }


        /// <summary>
        /// The receiver is not programmed here. Per-acquisition receiver setup happens in
        /// SetupReceiverTrigger. The method always returns true, and rxChan and abortHandle are not
        /// used.
        /// </summary>
        public override bool SetupTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle)
        {
            if (trigConfig.TriggerType != TriggerSource.CARD_IF_BURST)
            {
                // ClearWBBurstTrigger does nothing while a burst line is held, so a line claimed
                // during sequence planning survives until ShutdownTrigger.
                ClearWBBurstTrigger(trigConfig);
            }
            m_T2Trigger.RouteIntSwpFromReceiver(true);
            
            return true;
        }

        public override bool ShutdownTrigger(SacqTriggerConfig trigConfig)
        {
            // The base result is ignored and true is always returned. Both flags are cleared, so a
            // repeated call does nothing further here.
            base.ShutdownTrigger(trigConfig);

            if (m_InternalTrigOutRouted)
            {
                m_T2TriggerOutRouter.DisableT2Trig2Out();
                m_InternalTrigOutRouted = false;
            }
            if (m_IsWBBurstTrig)
            {
                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(this.Name, m_WBBurstTrigLine);
                m_IsWBBurstTrig = false;
            }
            return true;
        }


        public void SetupRxExtTrigRoute(SacqListSeqConfig listSeqConfig)
        {
            // The count is capped at the array length. For example, NumAcquisitions 10 with 4
            // entries loops 4 times.
            int numAcquisitions = Math.Min(listSeqConfig.NumAcquisitions, listSeqConfig.Acquisitions.Length);

            SacqListSeqAcqConfig acqConfig = null;
            SacqTriggerConfig trigConfig = null;

            // This counts the distinct sources that have received an input. The per-source flags
            // make a source repeated in later acquisitions reuse its first assignment.
            int numExtLinesUsed = 0;
            bool rfBurstUsed = false;
            bool crfSourceUsed = false;
            bool frontPanelUsed = false;
            bool rearPanelUsed = false;
            bool wbBurstUsed = false;

            // All routes are reset before the walk, so a source missing from this sequence
            // resolves to ExtTrigSelect_Off in GetRxExtTrigLine.
            m_RFBurstTrigRoute = RxExtTrigRoute.Off;
            m_WBBurstTrigRoute = RxExtTrigRoute.Off;
            m_ExtFrontTrigRoute = RxExtTrigRoute.Off;
            m_ExtRearTrigRoute = RxExtTrigRoute.Off;
            m_CRFSourceTrigRoute = RxExtTrigRoute.Off;

            for (int i = 0; i < numAcquisitions; i++)
            {
                acqConfig = listSeqConfig.Acquisitions[i];
                trigConfig = acqConfig.TriggerConfig;

                switch (trigConfig.TriggerType)
                {
                    // These two sources take no receiver input, and their TriggerControlRoute is
                    // left as it was.
                    case TriggerSource.TRIG_SOURCE_EXTERN_TRIG_1:
                    case TriggerSource.TRIG_SOURCE_HARDWARE_CAL_STATE:
                        break;
                    case TriggerSource.TRIG_SOURCE_GATE_RF_BURST:
                        // The control route is set on every acquisition with this source, but an
                        // input is assigned only on its first occurrence.
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
                        if (!rfBurstUsed)
                        {
                            // This check runs before the increment, so the counter never passes 3.
                            // A fourth distinct source throws and leaves the earlier routes
                            // already programmed.
                            if (numExtLinesUsed >= MAX_RX_TRIG_IN)
                            {
                                throw new Exception("Analyzer Trigger settings conflict: Cannot support more than 3 types of external triggers in one sequence");
                            }
                            // The pre-increment gives inputs in order of first use. For example,
                            // the sequence EXTERN_TRIG_2, GATE_RF_BURST, EXTERN_TRIG_2,
                            // EXTERN_TRIG_3 gives front 1, RF burst 2 and rear 3.
                            m_RFBurstTrigRoute = (RxExtTrigRoute)(++numExtLinesUsed);
                            SetupT2TrigRoute(trigConfig, m_RFBurstTrigRoute);
                            rfBurstUsed = true;
                        }
                        break;
                    case TriggerSource.CARD_IF_BURST:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
                        if (!wbBurstUsed)
                        {
                            if (numExtLinesUsed >= MAX_RX_TRIG_IN)
                            {
                                throw new Exception("Analyzer Trigger settings conflict: Cannot support more than 3 types of external triggers in one sequence");
                            }
                            // If the manager returns neither CT01 nor CT02, the type stays
                            // CARD_IF_BURST for the DIF setup and m_IsWBBurstTrig is not set, yet
                            // an input is still used.
                            SetupWBBurstTrigger(trigConfig);
                            if (m_WBBurstTrigLine == SharedCardCageTrigger.CT01) 
                            {
                                trigConfig.TriggerType = TriggerSource.TRIG_SOURCE_CardCageTrigger1;
                                m_IsWBBurstTrig = true;
                            }
                            else if (m_WBBurstTrigLine == SharedCardCageTrigger.CT02) 
                            {
                                trigConfig.TriggerType = TriggerSource.TRIG_SOURCE_CardCageTrigger2;
                                m_IsWBBurstTrig = true;
                            }

                            m_WBBurstTrigRoute = (RxExtTrigRoute)(++numExtLinesUsed);
                            // The DIF output is set up while the config carries the card-cage
                            // source. The type is restored straight after, so later lookups by
                            // CARD_IF_BURST still work.
                            SetupT2TrigRoute(trigConfig, m_WBBurstTrigRoute);
                            // return the trigger type back to card IF burst
                            trigConfig.TriggerType = TriggerSource.CARD_IF_BURST;
                            wbBurstUsed = true;
                        }
                        break;
                    case TriggerSource.TRIG_SOURCE_EXTERN_TRIG_2:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
                        if (!frontPanelUsed)
                        {
                            if (numExtLinesUsed >= MAX_RX_TRIG_IN)
                            {
                                throw new Exception("Analyzer Trigger settings conflict: Cannot support more than 3 types of external triggers in one sequence");
                            }
                            m_ExtFrontTrigRoute = (RxExtTrigRoute)(++numExtLinesUsed);
                            SetupT2TrigRoute(trigConfig, m_ExtFrontTrigRoute);
                            frontPanelUsed = true;
                        }
                        break;
                    case TriggerSource.TRIG_SOURCE_EXTERN_TRIG_3:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
                        if (!rearPanelUsed)
                        {
                            if (numExtLinesUsed >= MAX_RX_TRIG_IN)
                            {
                                throw new Exception("Analyzer Trigger settings conflict: Cannot support more than 3 types of external triggers in one sequence");
                            }
                            m_ExtRearTrigRoute = (RxExtTrigRoute)(++numExtLinesUsed);
                            SetupT2TrigRoute(trigConfig, m_ExtRearTrigRoute);
                            rearPanelUsed = true;
                        }
                        break;
                    case TriggerSource.TRIG_SOURCE_INTERNAL:
                    case TriggerSource.CARD_IF:
                    case TriggerSource.TRIG_SOURCE_HRDW_SGTrig:
                        // These sources trigger inside the receiver and use none of the three
                        // inputs.
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        break;
                    case TriggerSource.TRIG_SOURCE_GATED_SGTrig:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
                        if (!crfSourceUsed)
                        {
                            if (numExtLinesUsed >= MAX_RX_TRIG_IN)
                            {
                                throw new Exception("Analyzer Trigger settings conflict: Cannot support more than 3 types of external triggers in one sequence");
                            }
                            m_CRFSourceTrigRoute = (RxExtTrigRoute)(++numExtLinesUsed);
                            // The card-cage line named for the signal generator trigger output
                            // picks the temporary source type. Any other line leaves GATED_SGTrig
                            // in place for the DIF setup.
                            SharedCardCageTrigger extLine = m_SharedTrigMgr.GetSCCTByUserName(SigGenTrigger.SigGenTrigOut);
                            switch (extLine)
                            {
                                case SharedCardCageTrigger.CT01:
                                    trigConfig.TriggerType = TriggerSource.TRIG_SOURCE_CardCageTrigger1;
                                    break;
                                case SharedCardCageTrigger.CT02:
                                    trigConfig.TriggerType = TriggerSource.TRIG_SOURCE_CardCageTrigger2;
                                    break;
                            }
                            SetupT2TrigRoute(trigConfig, m_CRFSourceTrigRoute);
                            // The type is restored so that SetupReceiverTrigger can find
                            // m_CRFSourceTrigRoute by GATED_SGTrig.
                            trigConfig.TriggerType = TriggerSource.TRIG_SOURCE_GATED_SGTrig;
                            crfSourceUsed = true;
                        }
                        break;

                }
            }
        }


        public void SetupReceiverTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle)
        {
            // Sources not listed, such as EXTERN_TRIG_1 and HRDW_SGTrig, program nothing here.
            switch (trigConfig.TriggerType)
            {
                case TriggerSource.TRIG_SOURCE_INTERNAL:
                    // InternalFreeRun is written into the caller's config and is not reset
                    // afterwards.
                    trigConfig.InternalFreeRun = true;
                    m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                    break;
                case TriggerSource.TRIG_SOURCE_STEPPED_FREQ:
                    m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                    break;
                case TriggerSource.CARD_IF:
                    // This is the same in-place conversion as elsewhere. A level of 30 becomes 10
                    // and 10 becomes 1, so the config keeps the linear value.
                    trigConfig.TriggerLevel = System.Math.Pow(10, (trigConfig.TriggerLevel - 10) / 20.0);
                    // use rx resources if CARD_IF is selected
                    if (rxChan == 0)
                    {
                        trigConfig.TriggerType = TriggerSource.TRIG_SOURCE_RX1_IF;
                    }
                    else 
                    if (rxChan == 1)
                    {
                        trigConfig.TriggerType = TriggerSource.TRIG_SOURCE_RX2_IF;
                    }
                    // An rxChan other than 0 or 1 leaves the type as CARD_IF when it reaches the
                    // receiver.
                    m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);

                    trigConfig.TriggerType = TriggerSource.CARD_IF;
                    break;
                case TriggerSource.TRIG_SOURCE_RX1_IF:
                case TriggerSource.TRIG_SOURCE_RX2_IF:
                    trigConfig.TriggerLevel = System.Math.Pow(10, (trigConfig.TriggerLevel - 10) / 20.0);
                    m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                    // Afterwards the config reads CARD_IF, whether RX1_IF or RX2_IF came in.
                    trigConfig.TriggerType = TriggerSource.CARD_IF;
                    break;
                case TriggerSource.TRIG_SOURCE_EXTERN_TRIG_2:
                case TriggerSource.TRIG_SOURCE_EXTERN_TRIG_3:
                case TriggerSource.TRIG_SOURCE_GATE_RF_BURST:
                case TriggerSource.TRIG_SOURCE_GATED_SGTrig:
                        // The input comes from the assignment made by SetupRxExtTrigRoute. If that
                        // source was never planned, the result is ExtTrigSelect_Off.
                        trigConfig.RxExtTrigSelect = GetRxExtTrigLine(trigConfig.TriggerType);
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                        break;
                case TriggerSource.CARD_IF_BURST:
                        trigConfig.RxExtTrigSelect = GetRxExtTrigLine(trigConfig.TriggerType);
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);

                        break;
            }
        }


        /// <summary>
        /// The flag is kept in step with the hardware, so that ShutdownTrigger disables the output
        /// only when it was enabled here.
        /// </summary>
        public void SetupT2InternalTrigOutput(bool isEnable)
        {
            if (isEnable)
            {
                m_InternalTrigOutRouted = true;
                m_T2TriggerOutRouter.SetT2Trig2OutMux(T2TriggerOutRouter.RxTriggerOutSel.TrigOut2);
            }
            else
            {
                m_InternalTrigOutRouted = false;
                m_T2TriggerOutRouter.DisableT2Trig2Out();
            }
        }


        private ReceiverExternalTrigger GetRxExtTrigLine(TriggerSource trigSource)
        {            
            // The lookup has two steps. The source picks its stored route, and the route maps to
            // an internal trigger line: 1 to Int_Trigger_1, 2 to Int_Trigger_2 and 3 to
            // Int_Trigger_3. Sources without a route, CARD_IF included, give Off.
            ReceiverExternalTrigger trigLine = ReceiverExternalTrigger.ExtTrigSelect_Off;
            RxExtTrigRoute extTrigRoute = RxExtTrigRoute.Off;

            switch (trigSource)
            {
                case TriggerSource.TRIG_SOURCE_GATE_RF_BURST:
                    extTrigRoute = m_RFBurstTrigRoute;
                    break;
                case TriggerSource.TRIG_SOURCE_EXTERN_TRIG_2:
                    extTrigRoute = m_ExtFrontTrigRoute;
                    break;
                case TriggerSource.TRIG_SOURCE_EXTERN_TRIG_3:
                    extTrigRoute = m_ExtRearTrigRoute;
                    break;
                case TriggerSource.TRIG_SOURCE_GATED_SGTrig:
                    extTrigRoute = m_CRFSourceTrigRoute;
                    break;
                case TriggerSource.CARD_IF_BURST:
                    extTrigRoute = m_WBBurstTrigRoute;
                    break;
                case TriggerSource.CARD_IF:
                    break;

            }

            switch (extTrigRoute)
            {
                case RxExtTrigRoute.Off:
                    trigLine = ReceiverExternalTrigger.ExtTrigSelect_Off;
                    break;
                case RxExtTrigRoute.SweepTrigToRxTrig1:
                    trigLine = ReceiverExternalTrigger.ExtTrigSelect_Int_Trigger_1;
                    break;
                case RxExtTrigRoute.SweepArmToRxTrig2:
                    trigLine = ReceiverExternalTrigger.ExtTrigSelect_Int_Trigger_2;
                    break;
                case RxExtTrigRoute.GateArmToRxTrig3:
                    trigLine = ReceiverExternalTrigger.ExtTrigSelect_Int_Trigger_3;
                    break;
            }

            return trigLine;
        }


        private void SetupT2TrigRoute(SacqTriggerConfig trigConfig, RxExtTrigRoute rxExtTrigRoute)
        {
            // Each input number fixes which DIF output signal is generated and which select latch
            // is written. Off programs nothing.
            switch (rxExtTrigRoute)
            {
                case RxExtTrigRoute.SweepTrigToRxTrig1:
                    m_T2DifTrigger.SetupDifOutputSignal(trigConfig, DifTrigger.DifOutputSignal.SweepTrig);
                    ml_RxTrig1Sel.Set(0);
                    break;
                    
                case RxExtTrigRoute.SweepArmToRxTrig2:
                    m_T2DifTrigger.SetupDifOutputSignal(trigConfig, DifTrigger.DifOutputSignal.SweepArm);
                    ml_RxTrig2Sel.Set(1);
                    break;

                case RxExtTrigRoute.GateArmToRxTrig3:
                    m_T2DifTrigger.SetupDifOutputSignal(trigConfig, DifTrigger.DifOutputSignal.GateArm);
                    ml_RxTrig3Sel.Set(2);
                    break;
            }
        }


        private void SetupWBBurstTrigger(SacqTriggerConfig trigConfig)
        {
            // If no RFBurstTrigger was found in Bind, nothing is programmed and m_WBBurstTrigLine
            // keeps whatever value it already held.
            if (m_WBBurstTrigger != null)
            {
                m_WBBurstTrigger.RelBctTriggerEnable = false;
                m_WBBurstTrigger.SetRFBurstTriggerLevel(trigConfig.TriggerLevel);

                // The granted line is also recorded in the config. Any line other than CT01 or
                // CT02 turns the IF mux output off and resets the burst DAC.
                m_WBBurstTrigLine = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(this.Name);
                trigConfig.CurrentCardCageTrigger = m_WBBurstTrigLine;
                switch (m_WBBurstTrigLine)
                {
                    case SharedCardCageTrigger.CT01:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.CardCageTrigger1;
                        break;
                    case SharedCardCageTrigger.CT02:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.CardCageTrigger2;
                        break;
                    default:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.Off;
                        m_WBBurstTrigger.ResetRFBurstTriggerDac();               
                        break;

                }
            }
        }


        private void ClearWBBurstTrigger(SacqTriggerConfig trigConfig)
        {
            // This acts only while no burst line is held. When it runs, it resets the DAC, turns
            // the mux off and marks the config as using no card-cage line.
            if (m_WBBurstTrigger != null && m_IsWBBurstTrig == false)
            {
                m_WBBurstTrigger.ResetRFBurstTriggerDac();
                m_WBBurstTrigger.RelBctTriggerEnable = false;
                m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.Off;
                m_IsWBBurstTrig = false;
                trigConfig.CurrentCardCageTrigger = SharedCardCageTrigger.None;

            }
        }


        /// <summary>
        /// Each value equals the receiver trigger input number. SetupRxExtTrigRoute relies on this
        /// when it casts its counter to this type.
        /// </summary>
        public enum RxExtTrigRoute
        {
            Off = 0,
            SweepTrigToRxTrig1 = 1,
            SweepArmToRxTrig2 = 2,
            GateArmToRxTrig3 = 3,
        }


    }
}
