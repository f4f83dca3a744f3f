namespace HADS {
    using System;
    using System.Linq;
    using Agilent.CommonBaseband.HWControl;
    using Agilent.Physics;

    /// <summary>
    /// Sends frequency-mask and external-analog-arm trigger outputs through a shared card-cage line
    /// from the WB DIF receiver. All other types go to the base router.
    /// </summary>
    public class WBDIFTriggerOutRouter : FeldsparTriggerOutRouter
    {
        #region Data Members

        /// <summary>
        /// True while the receiver state machine signal drives the output; the polarity setters
        /// then invert the requested polarity.
        /// </summary>
        protected Boolean m_WBDIFReceiverTrig1OutStateMachineSignal = false;
        protected Boolean m_WBDIFReceiverTrig2OutStateMachineSignal = false;
        #endregion

        #region Public Interface

        /// <summary>
        /// Sets the hardware for trigger out 1.  
        /// 
        /// NOTE:  Frequency mask and external analog arm signals are routed from the WB DIF
        ///        receiver through a shared card cage trigger line.
        /// </summary>
        public override TriggerOutType Trigger1Out
        {
            set
            {
                // Each output tests its own trigger source, for the IF path 2 case as for the Arm
                // check.
                if (m_Trigger1Source == TriggerSource.IFPath_2_IQ_From_DIF_A_DDC ||
                    m_Trigger1Source == TriggerSource.IFPath_2_IQ_From_DIF_B_DDC)
                {
                    /* 
                     * Since the trigger source is IF Path 2, we don't need to do any of
                     * this trigger out line busines.  We can just setup for WBDIF like we
                     * need.
                     * 
                     * Shutdown any default line.
                     */
                    m_WBDIFReceiverTrig1OutStateMachineSignal = false;
                    ShutdownRxTrigOut(m_scctTrigOut1);
                    base.Trigger1Out = value;
                }

                else if(value ==  Agilent.Physics.TriggerOutType.WBIFFreqMaskReached ||
                   (value == TriggerOutType.Arm && m_Trigger1Source == TriggerSource.ExternalAnalog))
                {
                    if (m_ValidHardware)
                    {
                        // The flag is cleared and the line shut down before anything new is
                        // requested. If the request fails, the output stays down with normal
                        // polarity mapping.
                        m_WBDIFReceiverTrig1OutStateMachineSignal = false;
                        ShutdownRxTrigOut(m_scctTrigOut1);
                        bool enable = MapTriggerOutTypeToTriggerOutEnable(value);
                        // Both handled types appear in the enable map, so this branch normally
                        // enables the output; the else branch only releases resources.
                        m_ToronadoTriggerOutRouter.EnableTrigger1Out = enable;
                        if (enable == true)
                        {
                            ReceiverTriggerRegister regRxDaqTrigOut;
                            switch (value)
                            {   
                                case Agilent.Physics.TriggerOutType.WBIFFreqMaskReached:
                                    // Returns UNKNOWN when no shared line or gate is free; nothing is
                                    // then programmed, and the output stays enabled without a
                                    // source.
                                    m_scctTrigOut1 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID1);    
                                    m_gateTrigOut1 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID1);   
                                                                 
                                    if(m_scctTrigOut1 != SharedCardCageTrigger.UNKNOWN &&
                                        m_gateTrigOut1 != ExtTrigOutGate.UNKNOWN)                                    
                                    {
                                        regRxDaqTrigOut = null;
                                        regRxDaqTrigOut = m_RxApi.ReceiverApi.TriggerOutput[1];
                                        // The inverted receiver output is why the polarity setters
                                        // flip the requested polarity while this flag is set.
                                        regRxDaqTrigOut.Invert = true;
                                        m_WBDIFReceiverTrig1OutStateMachineSignal = true;
                                        regRxDaqTrigOut.MaskField.Trig0 = 1;
                                        // The stretch value 30 is passed as given in the receiver
                                        // register's own units.
                                        regRxDaqTrigOut.Stretch = 30;

                                        SetupDifTrigger(m_scctTrigOut1, m_gateTrigOut1);

                                        // For visibility
                                        m_ToronadoTriggerOutRouter.Trig1OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut1);
                                    }
                                    break;
                                case Agilent.Physics.TriggerOutType.Arm:
                                    if (m_Trigger1Source == TriggerSource.ExternalAnalog)
                                    {
                                        m_scctTrigOut1 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID1);
                                        m_gateTrigOut1 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID1);

                                        if (m_scctTrigOut1 != SharedCardCageTrigger.UNKNOWN &&
                                         m_gateTrigOut1 != ExtTrigOutGate.UNKNOWN)
                                        {
                                            m_WBDIFReceiverTrig1OutStateMachineSignal = true;
                                            SetupRxTrigOut(m_scctTrigOut1, m_Trigger1Source);
                                            SetupDifTrigger(m_scctTrigOut1, m_gateTrigOut1);

                                            // For visibility
                                            m_ToronadoTriggerOutRouter.Trig1OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut1);
                                        }
                                    }
                                    break;
                            }//switch()
                        }
                        else
                        {
                            // Lines are released only on this path. Switching to a type handled by
                            // the base router shuts the receiver output down without releasing its
                            // line or gate.
                            m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(m_requestID1, m_scctTrigOut1);
                            m_SharedTrigMgr.ReleaseExtTrigOutGate(m_requestID1, m_gateTrigOut1);
                        }
                    }//if()
                }//else()
                else
                {
                    m_WBDIFReceiverTrig1OutStateMachineSignal = false;
                    ShutdownRxTrigOut(m_scctTrigOut1);
                    base.Trigger1Out = value;
                }
            }//set()
        }//Trigger1Out

        /// <summary>
        /// Sets the hardware for trigger out 2.  
        /// 
        /// NOTE:  Frequency mask and external analog arm signals are routed from the WB DIF
        ///        receiver through a shared card cage trigger line.
        /// </summary>
        public override TriggerOutType Trigger2Out
        {
            set
            {
                if (m_Trigger2Source == TriggerSource.IFPath_2_IQ_From_DIF_A_DDC ||
                    m_Trigger2Source == TriggerSource.IFPath_2_IQ_From_DIF_B_DDC)
                {
                    /* 
                     * Since the trigger source is IF Path 2, we don't need to do any of
                     * this trigger out line busines.  We can just setup for WBDIF like we
                     * need.
                     * 
                    * Shutdown any existing line.
                     */
                    m_WBDIFReceiverTrig2OutStateMachineSignal = false;
                    ShutdownRxTrigOut(m_scctTrigOut2);
                    base.Trigger2Out = value;
                }

                else if(value == Agilent.Physics.TriggerOutType.WBIFFreqMaskReached ||
                    (value == TriggerOutType.Arm && m_Trigger2Source == TriggerSource.ExternalAnalog))
                {
                    // With invalid hardware the request is dropped; neither the Toronado router
                    // nor the base router is touched.
                    if (m_ValidHardware)
                    {
                        m_WBDIFReceiverTrig2OutStateMachineSignal = false;
                        ShutdownRxTrigOut(m_scctTrigOut2);
                        bool enable = MapTriggerOutTypeToTriggerOutEnable(value);
                        m_ToronadoTriggerOutRouter.EnableTrigger2Out = enable;
                        if (enable == true)
                        {
                            ReceiverTriggerRegister regRxDaqTrigOut;
                            switch (value)
                            {
                                case Agilent.Physics.TriggerOutType.WBIFFreqMaskReached:
                                    m_scctTrigOut2 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID2);
                                    m_gateTrigOut2 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID2);

                                    if (m_scctTrigOut2 != SharedCardCageTrigger.UNKNOWN &&
                                     m_gateTrigOut2 != ExtTrigOutGate.UNKNOWN)                                    
                                    {
                                        regRxDaqTrigOut = null;
                                        // Output 2 uses receiver trigger output index 2, matching
                                        // SharedCardCageTrigger.Trigger2Out in SetupRxTrigOut.
                                        regRxDaqTrigOut = m_RxApi.ReceiverApi.TriggerOutput[2];
                                        regRxDaqTrigOut.Invert = true;
                                        m_WBDIFReceiverTrig2OutStateMachineSignal = true;
                                        regRxDaqTrigOut.MaskField.Trig0 = 1;
                                        regRxDaqTrigOut.Stretch = 30;

                                        SetupDifTrigger(m_scctTrigOut2, m_gateTrigOut2);

                                        // For visibility
                                        m_ToronadoTriggerOutRouter.Trig2OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut2);
                                    }
                                    break;
                                case Agilent.Physics.TriggerOutType.Arm:
                                    if (m_Trigger2Source == TriggerSource.ExternalAnalog)
                                    {
                                        m_scctTrigOut2 = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(m_requestID2);
                                        m_gateTrigOut2 = m_SharedTrigMgr.RequestExtTrigOutGate(m_requestID2);

                                        if (m_scctTrigOut2 != SharedCardCageTrigger.UNKNOWN &&
                                         m_gateTrigOut2 != ExtTrigOutGate.UNKNOWN)
                                        {
                                            m_WBDIFReceiverTrig2OutStateMachineSignal = true;
                                            SetupRxTrigOut(m_scctTrigOut2, m_Trigger2Source);
                                            SetupDifTrigger(m_scctTrigOut2, m_gateTrigOut2);

                                            // For visibility
                                            m_ToronadoTriggerOutRouter.Trig2OutputMux = MapExtTrigOutGateTypeToTriggerOutMux(m_gateTrigOut2);
                                        }
                                    }
                                    break;
                            }//switch()
                        }
                        else
                        {
                            m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(m_requestID2, m_scctTrigOut2);
                            m_SharedTrigMgr.ReleaseExtTrigOutGate(m_requestID2, m_gateTrigOut2);
                        }
                    }//if()
                }//else()
                else
                {
                    m_WBDIFReceiverTrig2OutStateMachineSignal = false;
                    ShutdownRxTrigOut(m_scctTrigOut2);
                    base.Trigger2Out = value;
                }
            }//set()
        }//Trigger2Out

        /// <summary>
        /// Sets the polarity for trigger out 1.  
        /// 
        /// NOTE:  If the state machine signal is in operation on trigger out 1, the
        ///        requested polarity is inverted.
        ///     
        /// </summary>
        public override TriggerOutPolarity Trigger1OutPolarity
        {
            get
            {
                return base.Trigger1OutPolarity;
            }
            set
            {
                // Polarity has to be set after Trigger1Out, because that setter decides the
                // state-machine flag this reads. Setting it before would store the unflipped
                // value.
                if (m_WBDIFReceiverTrig1OutStateMachineSignal == false)
                {
                    base.Trigger1OutPolarity = value;
                }
                else
                {
                    if (value == TriggerOutPolarity.Inverted)
                    {
                        // Example: a requested Inverted becomes Normal here, since the receiver
                        // output is already inverted, so the net result is an inverted pin.
                        base.Trigger1OutPolarity = Agilent.Physics.TriggerOutPolarity.Normal;
                    }
                    else
                    {
                        base.Trigger1OutPolarity = Agilent.Physics.TriggerOutPolarity.Inverted;
                    }
                }
            }//set()
        }//Trigger1OutPolarity
        
        /// <summary>
        /// Sets the polarity for trigger out 2.  
        /// 
        /// NOTE:  If the state machine signal is in operation on trigger out 2, the
        ///        requested polarity is inverted.
        ///     
        /// </summary>
        public override TriggerOutPolarity Trigger2OutPolarity
        {
            get
            {
                return base.Trigger2OutPolarity;
            }
            set
            {
                if (m_WBDIFReceiverTrig2OutStateMachineSignal == false)
                {
                    base.Trigger2OutPolarity = value;
                }
                else
                {
                    if (value == TriggerOutPolarity.Inverted)
                    {
                        base.Trigger2OutPolarity = Agilent.Physics.TriggerOutPolarity.Normal;
                    }
                    else
                    {
                        base.Trigger2OutPolarity = Agilent.Physics.TriggerOutPolarity.Inverted;
                    }
                }
            }//set()
        }//Trigger2OutPolarity
        #endregion

        #region Protected Interface

        /// <summary>
        /// Sets up trigger out 1 or trigger out 2 as a WBDIF state machine signal output.  This is output on 
        /// either trigger out 1 or trigger out 2 of the WBDIF receiver back panel.
        /// 
        /// This method in effect will setup the state machine signal as invert and stretch.
        /// </summary>
        /// <param name="scctTrigOutSel"> I - Trigger out number to setup. </param>
        /// <param name="rxTrigSrc"> I - Receiver trigger source.</param>
        protected override void SetupRxTrigOut(SharedCardCageTrigger scctTrigOutSel, TriggerSource rxTrigSrc)
        {
            ReceiverTriggerRegister rxTrigOutRegister = null;
            // Any line other than line 1 or 2 (TRIG_n or TriggerNOut), UNKNOWN included, leaves the register
            // null and does nothing.
            switch(scctTrigOutSel)
            {
               case Agilent.Physics.SharedCardCageTrigger.TRIG_1:
               case Agilent.Physics.SharedCardCageTrigger.Trigger1Out:
                   rxTrigOutRegister = m_RxApi.ReceiverApi.TriggerOutput[1];
                   break;
               case Agilent.Physics.SharedCardCageTrigger.TRIG_2:
               case Agilent.Physics.SharedCardCageTrigger.Trigger2Out:  
                   rxTrigOutRegister = m_RxApi.ReceiverApi.TriggerOutput[2];
                   break;
           }//switch()
           
           if(rxTrigOutRegister != null)
           {
               rxTrigOutRegister.Invert = true;

               // External analog signals are (control inverts polarity of output state machine signal)
               // highly active and the state machine signal is highly active.  This gives us low
               // active which is what the old spec says.
               if (rxTrigSrc == TriggerSource.ExternalAnalog)
               {
                   // Only external-analog sources get the run mask and stretch. Other sources are
                   // left inverted with the mask untouched.
                   rxTrigOutRegister.MaskField.Run0 = 1;
                   rxTrigOutRegister.Stretch = 30;
               }
           }//if()
        }//SetupRxTrigOut()

        /// <summary>
        /// Shut down the specified trigger out (either trigger out 1 or trigger out 2).
        /// This method targets WBDIF receiver trigger out hardware.
        /// </summary>
        /// <param name="scctTrigOutSel"> I - Requested trigger out number to shut down. </param>
        protected override void ShutdownRxTrigOut(SharedCardCageTrigger scctTrigOutSel)
        {
            ReceiverTriggerRegister rxTrigOutRegister = null;
            switch (scctTrigOutSel)
            {
                case Agilent.Physics.SharedCardCageTrigger.TRIG_1:
                case Agilent.Physics.SharedCardCageTrigger.Trigger1Out:
                    rxTrigOutRegister = m_RxApi.ReceiverApi.TriggerOutput[1];
                    break;
                case Agilent.Physics.SharedCardCageTrigger.TRIG_2:
                case Agilent.Physics.SharedCardCageTrigger.Trigger2Out:
                    rxTrigOutRegister = m_RxApi.ReceiverApi.TriggerOutput[2];
                    break;
            }//switch()

            if(rxTrigOutRegister != null)
            {
                // A zero mask stops the receiver from driving the line; None or an unknown line is
                // ignored.
                rxTrigOutRegister.Mask = 0;
            }//if()
        }//ShutdownRxTriggerOut()
        #endregion
    }//WBDIFTriggerOutRouter()
}//HADS namespace
