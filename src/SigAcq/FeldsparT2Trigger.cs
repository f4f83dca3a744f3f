/*
 * Programs the trigger hardware for one acquisition according to its trigger source and reports
 * predicted trigger delays taken from a cal file. SetupTrigger chooses a control route for the
 * source and then calls the inherited receiver trigger (m_RxTrig). For most sources it also calls
 * the Toronado trigger, and that call's result becomes the return value. Bind subscribes to
 * changes of the MasterSlavePredictedRef10TriggerDelay cal file. The handler copies rows 1 and 2
 * into two fields, which PredictedTriggerDelay returns for EXTERN_TRIG_3 and INTERNAL sources.
 * Until Bind has run and the cal file has raised ItemChanged, both delays stay 0.
 */
using System;

using Agilent.Physics;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    public class FeldsparT2Trigger : FeldsparTriggerBase
    {
	    /// <summary>
	    /// Set only by the cal file handler from row 1; it stays 0 until that row changes after
	    /// Bind has subscribed.
	    /// </summary>
	    double m_ExternalTriggerPredictedDelay;
	    /// <summary>
	    /// Set only by the cal file handler from row 2; it is returned for TRIG_SOURCE_INTERNAL.
	    /// </summary>
	    double m_FreeRunTriggerPredictedDelay;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // The as-cast yields null when the factory returns no BasicCalFile, and then no
            // handler is attached and both predicted delays remain 0.
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("MasterSlavePredictedRef10TriggerDelay") as BasicCalFile;
            if (calFile != null) 
            {
               calFile.ItemChanged += MasterSlavePredictedRef10TriggerDelayRowChanged;
            }
        }

        /// <summary>
        /// When m_ValidHardware is false, nothing is programmed and the method returns true. The
        /// result reflects only m_ToronadoTrigger.SetupTrigger, so the receiver-only branches
        /// always return true.
        /// </summary>
        public override bool SetupTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle)
        {
            bool pass = true;

            if (m_ValidHardware)
            {
                switch (trigConfig.TriggerType)
                {
                    // Card IF burst is routed through the Toronado trigger in the same way as the
                    // default branch.
                    case TriggerSource.CARD_IF_BURST:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                        pass = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);

			            break;  
                    case TriggerSource.CARD_IF:     
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        // convert the dBm back to 12 bit. this acution and instr temp rx IF rcvr differently...grr.
                        trigConfig.TriggerLevel = System.Math.Pow(10, (trigConfig.TriggerLevel - 10) / 20.0);

                        // use rx resources if CARD_IF is selected
			            trigConfig.TriggerType = (rxChan == 0) ? TriggerSource.TRIG_SOURCE_RX1_IF : TriggerSource.TRIG_SOURCE_RX2_IF;
                        // Any rxChan other than 0 is given the RX2 IF type.
                        m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
			            
                        // This restores the original type, so the caller's config still reads
                        // CARD_IF after the receiver has been programmed with the per-channel IF
                        // type.
                        trigConfig.TriggerType = TriggerSource.CARD_IF;
                        break;
	                // Two receiver channels are programmed here. The requested channel gets
	                // HRDW_SGTrig with the converted level. Then the other channel gets
	                // HARDWARE_CAL_STATE with the same already-converted level: rxChan 0 pairs
	                // with channel 1, and any other rxChan pairs with channel 0.
	                case TriggerSource.TRIG_SOURCE_HRDW_SGTrig:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        trigConfig.TriggerLevel = System.Math.Pow(10, (trigConfig.TriggerLevel - 10) / 20.0);
                        m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                        trigConfig.TriggerType = TriggerSource.TRIG_SOURCE_HARDWARE_CAL_STATE;
		                m_RxTrig.SetupInternalTrigger(trigConfig, rxChan == 0 ? 1 : 0, abortHandle);
                        trigConfig.TriggerType = TriggerSource.TRIG_SOURCE_HRDW_SGTrig;
                        break;
		            // Unlike the HRDW_SGTrig case, the level is passed through unconverted and
		            // only the requested channel is set up.
		            case TriggerSource.TRIG_SOURCE_HARDWARE_CAL_STATE:
                        // This swaps the type to HRDW_SGTrig for this call only and then restores
                        // it, so the caller's config keeps the source it asked for.
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                        trigConfig.TriggerType = TriggerSource.TRIG_SOURCE_HRDW_SGTrig;
				        m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
                        trigConfig.TriggerType = TriggerSource.TRIG_SOURCE_HARDWARE_CAL_STATE;
				        break;

                    case TriggerSource.TRIG_SOURCE_EXTERN_TRIG_1:
                    case TriggerSource.TRIG_SOURCE_EXTERN_TRIG_2:
                    case TriggerSource.TRIG_SOURCE_EXTERN_TRIG_3:
                        // ForceFrameTrigSync chooses between the synchronised and the no-sync
                        // Toronado route, and the rest of the path is shared by all three external
                        // inputs.
                        if (trigConfig.ForceFrameTrigSync)
                        {
                            trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                        }
                        else
                        {
                            trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;
                        }
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                        pass = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        break;                   

                    case TriggerSource.TRIG_SOURCE_INTERNAL:                       
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                        pass = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        break;
                    // route trigger directly to Toronado
                    case TriggerSource.TRIG_SOURCE_STEPPED_FREQ:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                        pass = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        break;
                    // RxExtTrigSelect is overwritten with internal trigger 1 before the receiver
                    // is set up, so any selection already in the config is discarded.
                    case TriggerSource.CLINK_FORWARD:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
                        trigConfig.RxExtTrigSelect = ReceiverExternalTrigger.ExtTrigSelect_Int_Trigger_1;
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);

                        pass = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        break;
                    default:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                        m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
                        pass = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        break;
                }
            }

            return pass;
        }

        /// <summary>
        /// Predicted trigger delay based on trigger source - returns predicted delay in seconds
        /// </summary>
        public double PredictedTriggerDelay(SacqTriggerConfig trigConfig)
        {
	        // Only EXTERN_TRIG_3 and INTERNAL have a delay. Every other source, including the
	        // other external inputs, returns 0.
	        double delay = 0;

	        if (trigConfig.TriggerType == TriggerSource.TRIG_SOURCE_EXTERN_TRIG_3)
		        delay = m_ExternalTriggerPredictedDelay;
	        else if (trigConfig.TriggerType == TriggerSource.TRIG_SOURCE_INTERNAL)
		        delay = m_FreeRunTriggerPredictedDelay;
	        else
		        delay = 0;

	        return delay;
        }

        private void MasterSlavePredictedRef10TriggerDelayRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            // 0 - unused
            // 1 - RF External Ref10
            // 2 - Internal Ref10
	        int row = e.Index;

	        // Row 1 feeds the EXTERN_TRIG_3 delay and row 2 the INTERNAL delay that
	        // PredictedTriggerDelay returns. Row 0 and any other index are ignored, leaving both
	        // fields unchanged.
	        switch (row)
	        {
		        case 1:     //External trigger
			        m_ExternalTriggerPredictedDelay = e.Value;
			        break;
		        case 2:     //internal trigger
			        m_FreeRunTriggerPredictedDelay = e.Value;
			        break;
	        }
        }
    }
}
