/*
 * Extends the Feldspar routing for some output types. When an output is set to SweepEnd with a
 * Video source, or to one of the listed measurement types, a receiver trigger-output register is
 * programmed with one event bit. A select latch then routes that receiver output, and the Toronado
 * mux is set to RxBncOut and enabled. Output 1 uses receiver output 0 with ml_RxBnc1Sel, and
 * output 2 uses receiver output 1 with ml_RxBnc2Sel. Other types first set the pulse bit on the
 * receiver output and then fall through to the Feldspar routing. Two extra methods point output 2
 * at a chosen receiver output or disable it.
 */
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;

namespace HADS
{
    public class T2TriggerOutRouter : FeldsparTriggerOutRouter
    {
        #region members
        /// <summary>
        /// Latches that select which receiver trigger output is passed on. Bind dereferences both,
        /// so they must be assigned beforehand.
        /// </summary>
        public ManagedLatch ml_RxBnc1Sel;
        public ManagedLatch ml_RxBnc2Sel;
        #endregion
        /// <summary>
        /// Indexes the receiver's TriggerOutput registers 0 to 2. SetupRxBncMux writes one more
        /// than the value to the latch, so TrigOut1 becomes 2.
        /// </summary>
        public enum RxTriggerOutSel 
        {
              TrigOut0 = 0
            , TrigOut1 = 1
            , TrigOut2 = 2
        }
        /// <summary>
        /// Receiver output feeding each output: output 1 uses TrigOut0 and output 2 uses TrigOut1.
        /// The constructor sets the same pair.
        /// </summary>
        RxTriggerOutSel m_rtosToTrigOut1 = RxTriggerOutSel.TrigOut0;
        RxTriggerOutSel m_rtosToTrigOut2 = RxTriggerOutSel.TrigOut1;
        public override TriggerOutType Trigger1Out
        {
            set
            {
                // Video-sourced SweepEnd and every Meas type listed take the receiver path.
                // Anything else, including SweepStart and SweepEnd from other sources, goes
                // through the Feldspar routing.
                if (
                    ((value == TriggerOutType.SweepEnd) && (m_Trigger1Source == TriggerSource.Video))
                    || ((value == TriggerOutType.MeasStart) || (value == TriggerOutType.MeasStartNow))
                    || ((value == TriggerOutType.MeasPulseEnd) || (value == TriggerOutType.MeasArmIdle) || (value == TriggerOutType.MeasPulseIdle))
                    || ((value == TriggerOutType.MeasEnd) || (value == TriggerOutType.MeasPulseStart) || (value == TriggerOutType.MeasSync))
                    )
                {
                    // If the receiver API or the router is missing, the setter does nothing at all
                    // and does not fall back to the base routing.
                    if ((m_RxApi != null) && (m_RxApi.ReceiverApi != null)
                        && (m_ToronadoTriggerOutRouter != null))
                    {
                        ReceiverTriggerRegister moonRegister = null;
                        moonRegister = m_RxApi.ReceiverApi.TriggerOutput[0];
                        // Mask, Level and Stretch are cleared first, so only the bit chosen below
                        // is active, whatever the register held before.
                        moonRegister.Mask = 0;
                        moonRegister.Level = false;
                        moonRegister.Stretch = 0;

                            // Each type sets exactly one mask bit. All except MeasSync also drive
                            // Level true; MeasSync leaves Level false and sets a stretch instead.
                            if ((value == TriggerOutType.SweepEnd) && (m_Trigger1Source == TriggerSource.Video)
                                || ((value == TriggerOutType.MeasStart) || (value == TriggerOutType.MeasStartNow)))
                            {
                                moonRegister.MaskField.Run0 = 1;
                                moonRegister.Level = true;
                            }
                            else if (value == TriggerOutType.MeasPulseEnd)
                            {
                                moonRegister.MaskField.Trig0 = 1;
                                moonRegister.Level = true;
                            }
                            else if (value == TriggerOutType.MeasArmIdle)
                            {
                                moonRegister.MaskField.Idle0 = 1;
                                moonRegister.Level = true;
                            }
                            else if (value == TriggerOutType.MeasEnd)
                            {
                                moonRegister.MaskField.Run1 = 1;
                                moonRegister.Level = true;
                            }
                            else if (value == TriggerOutType.MeasPulseStart)
                            {
                                moonRegister.MaskField.Trig1 = 1;
                                moonRegister.Level = true;
                            }
                            else if (value == TriggerOutType.MeasPulseIdle)
                            {
                                moonRegister.MaskField.Idle1 = 1;
                                moonRegister.Level = true;
                            }
                            else if (value == TriggerOutType.MeasSync)
                            {
                                moonRegister.MaskField.SyncTrig = 1;
                                moonRegister.Stretch = 0x1E;
                            }

                        // The latch, then the mux and the enable, route receiver output 0 to
                        // output 1.
                        SetupRxBncMux(ml_RxBnc1Sel, m_rtosToTrigOut1);

                        m_ToronadoTriggerOutRouter.Trig1OutputMux = TriggerOutRouter.TrigOutputMux.RxBncOut;
                        m_ToronadoTriggerOutRouter.EnableTrigger1Out = true;
                    }
                }
                else
                {
                    // Leaving the receiver path sets the pulse bit on receiver output 0 before the
                    // base setter runs. The base setter's own shutdown call goes to the empty
                    // SharedCardCageTrigger overload, not this one.
                    ShutdownRxTrigOut(m_rtosToTrigOut1);
                    base.Trigger1Out = value;
                }
            }
        }

        public override TriggerOutType Trigger2Out
        {
            set
            {
                if (
                    ((value == TriggerOutType.SweepEnd) && (m_Trigger2Source == TriggerSource.Video))
                    || ((value == TriggerOutType.MeasStart) || (value == TriggerOutType.MeasStartNow))
                    || ((value == TriggerOutType.MeasPulseEnd) || (value == TriggerOutType.MeasArmIdle) || (value == TriggerOutType.MeasPulseIdle))
                    || ((value == TriggerOutType.MeasEnd) || (value == TriggerOutType.MeasPulseStart) || (value == TriggerOutType.MeasSync))
                    )
                {
                    if ((m_RxApi != null) && (m_RxApi.ReceiverApi != null)
                        && (m_ToronadoTriggerOutRouter != null))
                    {
                        ReceiverTriggerRegister moonRegister = null;
                        // Worked case: MeasEnd on output 2 clears register 1 and sets Run1 and
                        // Level. It then writes 2 to ml_RxBnc2Sel for TrigOut1, selects RxBncOut
                        // and enables output 2.
                        moonRegister = m_RxApi.ReceiverApi.TriggerOutput[1];
                        moonRegister.Mask = 0;
                        moonRegister.Level = false;
                        moonRegister.Stretch = 0;

                        if ((value == TriggerOutType.SweepEnd) && (m_Trigger2Source == TriggerSource.Video)
                            || ((value == TriggerOutType.MeasStart) || (value == TriggerOutType.MeasStartNow)))
                        {
                            moonRegister.MaskField.Run0 = 1;
                            moonRegister.Level = true;
                        }
                        else if (value == TriggerOutType.MeasPulseEnd)
                        {
                            moonRegister.MaskField.Trig0 = 1;
                            moonRegister.Level = true;
                        }
                        else if (value == TriggerOutType.MeasArmIdle)
                        {
                            moonRegister.MaskField.Idle0 = 1;
                            moonRegister.Level = true;
                        }
                        else if (value == TriggerOutType.MeasEnd)
                        {
                            moonRegister.MaskField.Run1 = 1;
                            moonRegister.Level = true;
                        }
                        else if (value == TriggerOutType.MeasPulseStart)
                        {
                            moonRegister.MaskField.Trig1 = 1;
                            moonRegister.Level = true;
                        }
                        else if (value == TriggerOutType.MeasPulseIdle)
                        {
                            moonRegister.MaskField.Idle1 = 1;
                            moonRegister.Level = true;
                        }
                        else if (value == TriggerOutType.MeasSync)
                        {
                            moonRegister.MaskField.SyncTrig = 1;
                            moonRegister.Stretch = 0x1E;
                        }

                        SetupRxBncMux(ml_RxBnc2Sel, m_rtosToTrigOut2);
   
                

                        m_ToronadoTriggerOutRouter.Trig2OutputMux = TriggerOutRouter.TrigOutputMux.RxBncOut;
                        m_ToronadoTriggerOutRouter.EnableTrigger2Out = true;
                    }
                }
                else
                {
                    ShutdownRxTrigOut(m_rtosToTrigOut2);
                    base.Trigger2Out = value;
                }
            }
        }
        
        // Default Constructor
        public T2TriggerOutRouter()
        {
            m_rtosToTrigOut1 = RxTriggerOutSel.TrigOut0;
            m_rtosToTrigOut2 = RxTriggerOutSel.TrigOut1;
        }


        /// <summary>
        /// Base binding runs first, so the router and receiver wrapper are looked up before the
        /// latches are bound.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            ml_RxBnc1Sel.Bind(hwMgr);
            ml_RxBnc2Sel.Bind(hwMgr);
        }

        /// <summary>
        /// Points output 2 at any receiver output without programming that output's register. It
        /// dereferences the router directly, so Bind must have found it.
        /// </summary>
        virtual public void SetT2Trig2OutMux(RxTriggerOutSel moonTrigOutSelect)
        {
            SetupRxBncMux( ml_RxBnc2Sel, moonTrigOutSelect);

            m_ToronadoTriggerOutRouter.Trig2OutputMux = TriggerOutRouter.TrigOutputMux.RxBncOut;
            m_ToronadoTriggerOutRouter.EnableTrigger2Out = true;
        }


        /// <summary>
        /// Clears only the enable; the latch, the mux and the receiver register keep their
        /// settings.
        /// </summary>
        virtual public void DisableT2Trig2Out()
        {
            m_ToronadoTriggerOutRouter.EnableTrigger2Out = false;
        }

        /// <summary>
        /// Does nothing without the receiver API. Otherwise the Pulse bit is added to whatever mask
        /// bits the selected register already has, and its stretch is set.
        /// </summary>
        protected virtual void ShutdownRxTrigOut(RxTriggerOutSel trigOutSel)
        {
            if ((m_RxApi != null) && (m_RxApi.ReceiverApi != null))
            {
                ReceiverTriggerRegister moonRegister = null;
                switch (trigOutSel)
                {
                    case RxTriggerOutSel.TrigOut0:
                        {
                            moonRegister = m_RxApi.ReceiverApi.TriggerOutput[0];
                            break;
                        }

                    case RxTriggerOutSel.TrigOut1:
                        {
                            moonRegister = m_RxApi.ReceiverApi.TriggerOutput[1];
                            break;
                        }

                    case RxTriggerOutSel.TrigOut2:
                        {
                            moonRegister = m_RxApi.ReceiverApi.TriggerOutput[2];
                            break;
                        }
                }

                moonRegister.MaskField.Pulse = 1;
                moonRegister.Stretch = 0x1000;
            }
        }

        /// <summary>
        /// A null latch is skipped; otherwise TrigOut0, TrigOut1 and TrigOut2 write 1, 2 and 3.
        /// </summary>
        protected virtual void SetupRxBncMux(ManagedLatch rxBncLatch, RxTriggerOutSel trigOutSel)
        {
            if (rxBncLatch != null)
            {
                switch (trigOutSel)
                {
                    case RxTriggerOutSel.TrigOut0:
                        {
                            rxBncLatch.Set(1);
                            break;
                        }

                    case RxTriggerOutSel.TrigOut1:
                        {
                            rxBncLatch.Set(2);
                            break;
                        }
                    case RxTriggerOutSel.TrigOut2:
                        {
                            rxBncLatch.Set(3);
                            break;
                        }
                }
            }
        }


    }
}
