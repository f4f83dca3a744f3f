/*
 * Sets up trigger routing for a signal source. Bind fetches the hardware objects from a
 * HardwareManager, and Init caches the source API and the mask of its first trigger generator.
 * InitTrigInTrigOut then takes card-cage lines from the shared trigger manager and sets the muxes.
 * SetupTrigger and the SetTriggerOut overloads program the trigger source, the trigger-out mask,
 * polarity and a DSP control register. ShutdownTrigger releases the lines and restores the
 * starting state. The granted line fields, the cached trigger settings and the generator mask are
 * shared across these calls. Most writes reach the hardware only on the next Apply.
 */
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.CRFSPlay;
using Agilent.Physics;
using Agilent.Physics.Timing;
using HADS;
using HADS.SigAcq;


namespace HADS.SigGen
{
    /// <summary>
    /// Holds one granted input line and one granted output line at a time. Calls must follow the
    /// order Bind, Init, InitTrigInTrigOut, then the setup calls.
    /// </summary>
    public class SigGenTrigger:LogicalMeasHW
    {
        /// <summary>
        /// These keys are used both to request and to release lines from the shared trigger
        /// manager, so a release must use the same key as the request.
        /// </summary>
        public static string SigGenTrigIn = "SigGenTrigIn";
        public static string SigGenTrigOut = "SigGenTrigOut";
        
        /// <summary>
        /// Leaves the object in the same line and trigger state that ShutdownTrigger restores, so a
        /// new object and a shut-down one behave alike.
        /// </summary>
        public SigGenTrigger()
        {
            m_T2DifTrigger  = null;
            m_SourceApi = null;
            m_SharedTrigMgr = null;
             m_SharedCCTrigInLine = SharedCardCageTrigger.None;
             m_SharedCCTrigOutLine = SharedCardCageTrigger.None;
             m_TrigSrc = CRFSTriggerSource.Free;
             m_TrigOut = CRFSTriggerOutput.None;
        }

       /// <summary>
       /// Stays None until InitTrigInTrigOut finds a Sync or Both segment, and goes back to None
       /// after ShutdownTrigger.
       /// </summary>
       public SharedCardCageTrigger SharedCCTrigOutLine 
        { 
            get { return m_SharedCCTrigOutLine; } 
        }

        /// <summary>
        /// The lookups use 'as', so a missing or differently typed entry leaves a field null
        /// instead of throwing. The two public latches must be assigned before this call because
        /// Bind is called on them directly.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_T2DifTrigger = hwMgr.GetHardware("DifTrigger") as T2DifTrigger;
            m_SourceWrapper = hwMgr.GetHardware("SourceApiWrapper") as SourceApiWrapper;
            m_SharedTrigMgr = SharedTriggerManager.Instance;
            m_FeTriggerOutRouter = hwMgr.GetHardware("FeTriggerOutRouter") as FeTriggerOutRouter;
            SrccTrig1OutMux.Bind(hwMgr);
            SrccTrig2OutMux.Bind(hwMgr);
         }

        /// <summary>
        /// Must run after Bind. It resets the trigger-out selection to Sequence and clears the
        /// user-defined routing and marker polarity, so SetTriggerOut starts from defaults.
        /// </summary>
        public override void Init()
        {
            if (m_SourceWrapper != null)
            {
                m_SourceApi = m_SourceWrapper.SourceApi;
            }

            // Init marker 1 mask
            m_MoonstoneTrig0Mask = m_SourceApi.TriggerGenerator [0].Mask;

	        m_TriggerOutSelection = CRFSTriggerOutSelection.Sequence;
            m_UserDefinedDataMarkRouting = 0;
            m_MarkerPolarity = 0;
        }

        /// <summary>
        /// Before any line is chosen, this sets both source output muxes and the rear-panel
        /// trigger-2 mux to 0, so afterward only the routing picked in this call is active. When
        /// both the external and the receiver trigger are flagged, the external path wins.
        /// </summary>
        public void InitTrigInTrigOut(SigGenBaseConfig sigGenConfig)
        {
	        // Allocate a shared card cage line for IF I trigger input
		    //=========================================================
            int numSeg = sigGenConfig.SourceSegmentInfoList.Count;
            bool useRearTrigInSig = false;
            bool useRearTrigOutSig = false;
            SrccTrig1OutMux.Set(0);

            SrccTrig2OutMux.Set(0);

            m_T2DifTrigger.SetRearPanelTrig2Mux(0);

            // set in polarity
            SetTriggerInPolarity(sigGenConfig.TrigInPolarity);

	        if (sigGenConfig.ExtTrigInUsed || sigGenConfig.RcvrTrigInUsed)
	        {			
		        // Enable card cage line, connect to mux for ext trig2 in, 
	            m_SharedCCTrigInLine =  m_SharedTrigMgr.RequestSharedCardCageTriggerLine(SigGenTrigIn);
		        m_T2DifTrigger.SetCardCageTrigEnable(m_SharedCCTrigInLine, true);
                if (sigGenConfig.ExtTrigInUsed)
                {
                    // The external port threshold is set before the line is routed to ExtTrig2.
                    m_T2DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig2, 1.2);

		            m_T2DifTrigger.SetCardCageTrigMux(m_SharedCCTrigInLine, (int) T2DifTrigger.CardCageTrigOutMux.ExtTrig2);		
                }
	            else
                {
		            // With only the receiver trigger in use, the input line is fed from TrigOut2
		            // instead.
		            m_T2DifTrigger.SetCardCageTrigMux(m_SharedCCTrigInLine, (int) T2DifTrigger.CardCageTrigOutMux.TrigOut2);		
                }
            }

	        // set out polarity
	        SetTriggerOutPolarity(sigGenConfig.TrigOutPolarity);

	    
	        // A Both segment sets both flags and ends the scan, while Sync sets only the input
	        // flag. For [Sync, None, Both], the input flag is set at segment 0 and both flags at
	        // segment 2. For [None, Sync], only the input flag is set, so an output line is
	        // allocated but the rear panel stays at 0.
	        for (int i = 0; i < numSeg; i++)
	        {
                if (sigGenConfig.SourceSegmentInfoList[i].RequestedSourceStep.TriggerOut == CRFSTriggerOutput.Both)
                {
			        useRearTrigInSig = true;
			        useRearTrigOutSig = true;
                    break;
                }
                else if (sigGenConfig.SourceSegmentInfoList[i].RequestedSourceStep.TriggerOut == CRFSTriggerOutput.Sync)
                {
			        useRearTrigInSig = true;
                }
            }

        
	        // Allocate a shared card cage line for trigger out lines
		    //=======================================================
	        if (useRearTrigInSig)
	        {			
                // Setup trigger generator #1 to output Segment sync
                m_SourceApi.TriggerGenerator[0].Stretch = 2000;

                // Clearing the mask leaves generator 0 with no mark selected until SetTriggerOut
                // sets one. Apply pushes both settings before the output line is requested.
                m_SourceApi.TriggerGenerator[0].Mask.Mask = 0;
		        m_SourceApi.Apply();

			
		        // Enable card cage line for trigger out
                m_SharedCCTrigOutLine =  m_SharedTrigMgr.RequestSharedCardCageTriggerLine(SigGenTrigOut);
                m_T2DifTrigger.SetCardCageTrigEnable(m_SharedCCTrigOutLine, true);
           
                // Routes the source output mux matching whichever line the manager granted. If
                // neither line 1 nor line 2 comes back, the line is enabled but no mux or rear
                // output is set.
                switch (m_SharedCCTrigOutLine)
                {
                    case SharedCardCageTrigger.TRIG_1:
                    case SharedCardCageTrigger.Trigger1:
                        SrccTrig1OutMux.Set(1);

                        // The rear-panel output follows the card-cage line only when some segment
                        // asked for Both.
                        if (useRearTrigOutSig)
                        {
                            m_T2DifTrigger.SetRearPanelTrig2Mux((int)T2DifTrigger.RearPanelTrigOutMux.CCTrig1);
                        }
 
                        // The front-end router is optional, and when it is present its aux input
                        // follows the same granted line.
                        if (m_FeTriggerOutRouter != null)
                        {
                            m_FeTriggerOutRouter.MpaAuxIn1TrigSource =  FeTriggerOutRouter.FeTriggerSource.CcTRIG_1;
                        }
                        break;
                    case SharedCardCageTrigger.TRIG_2:
                    case SharedCardCageTrigger.Trigger2:
                        SrccTrig2OutMux.Set(1);
                        if (useRearTrigOutSig)
                        {
                            m_T2DifTrigger.SetRearPanelTrig2Mux((int) T2DifTrigger.RearPanelTrigOutMux.CCTrig2);
                        }

                        if (m_FeTriggerOutRouter != null)
                        {
                            m_FeTriggerOutRouter.MpaAuxIn1TrigSource =  FeTriggerOutRouter.FeTriggerSource.CcTRIG_2;
                        }
                        
                        break;
                    default:
                        break;
            	}
            }

            // Note:  Initial trigger out selection comes to us by way of the segInfo struct
            m_TriggerOutSelection = sigGenConfig.SourceSegmentInfoList[0].RequestedSourceStep.TriggerOutSelection;
		}

        /// <summary>
        /// Disconnects, disables and releases both lines, and a line never allocated is passed as
        /// None. It then restores the constructor's trigger state so a later InitTrigInTrigOut
        /// starts fresh.
        /// </summary>
        public void ShutdownTrigger()
        {
	        m_T2DifTrigger.SetCardCageTrigMux(m_SharedCCTrigInLine, 0); // Disconnect trig in line from all muxes
	        m_T2DifTrigger.SetCardCageTrigEnable(m_SharedCCTrigInLine, false); // Disable card cage trig in line
	        m_T2DifTrigger.SetCardCageTrigMux(m_SharedCCTrigOutLine, 0); // Disconnect trig out line from all muxes
	        m_T2DifTrigger.SetCardCageTrigEnable(m_SharedCCTrigOutLine, false); // Disable card cage trig out line
	       
		    // Release card cage lines
		    m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(SigGenTrigIn,m_SharedCCTrigInLine);	
		    m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(SigGenTrigOut,m_SharedCCTrigOutLine);	
        
            m_SharedCCTrigInLine = SharedCardCageTrigger.None;
            m_SharedCCTrigOutLine = SharedCardCageTrigger.None;
            
            m_TrigSrc = CRFSTriggerSource.Free;
            m_TrigOut = CRFSTriggerOutput.None;
            m_TriggerOutSelection = CRFSTriggerOutSelection.Sequence;
        }

       /// <summary>
       /// Only segment 0 is read, and its values are cached for the parameterless SetTriggerOut.
       /// For External or GlobalTrigger, the card-cage input is chosen from the line
       /// InitTrigInTrigOut granted. If no line is granted, ExternalTriggerSelect is left as it
       /// was.
       /// </summary>
       public void SetupTrigger(SigGenBaseConfig sigGenConfig)
	    {
            // supports a single trigger source and a single trigger out for all segments for ENR
            TimeStepData tsd = sigGenConfig.SourceSegmentInfoList[0].RequestedSourceStep;
    	
            m_TrigSrc = tsd.TriggerSource;
            m_TrigOut = tsd.TriggerOut;
            m_UserDefinedDataMarkRouting = tsd.UserDefinedDataMarkRouting;
            // Bit n-1 of this value later gives the polarity for data mark routing n.
            m_MarkerPolarity = (short)tsd.MarkerPolarity;
    		
            // Configure FPGA state machine
	        switch(m_TrigSrc)
	        {
		        case CRFSTriggerSource.Free:
			        {
				        m_SourceApi.TriggerSource = Source.TrigSource.Free;
			        }
			        break;
		        case CRFSTriggerSource.External:
                case CRFSTriggerSource.GlobalTrigger:
			        {
				        m_SourceApi.TriggerSource = Source.TrigSource.External;
                    switch (m_SharedCCTrigInLine)
                    {
                        case SharedCardCageTrigger.TRIG_1:
                        case SharedCardCageTrigger.Trigger1:
					        m_SourceApi.ExternalTriggerSelect = Source.ExternalTrigger.CardCageTrigger1; 
					        break;
                        case SharedCardCageTrigger.TRIG_2:
                        case SharedCardCageTrigger.Trigger2:
                            m_SourceApi.ExternalTriggerSelect = Source.ExternalTrigger.CardCageTrigger2; 
					        break;
                    }
			        }
			        break;
		        case CRFSTriggerSource.Key:
			        {
				        m_SourceApi.TriggerSource = Source.TrigSource.OtherSource;	
			        }
			        break;
		        // Other sources, such as Channel or RFTrigger, leave the source's trigger source
		        // unchanged.
		        default:
			        {
			        }
			        break;
	        }


            // The register gets 1 for Key, 2 for Free and 0 for anything else. SwTrigger only acts
            // when it reads back 1.
            if (m_TrigSrc == CRFSTriggerSource.Key)
            {
    		    m_SourceApi.WriteUserRegister((int)HADS.SigGen.SigGenDspReg.TriggerCtlReg, 1);
            }
            else if (m_TrigSrc == CRFSTriggerSource.Free)
            {
    		    m_SourceApi.WriteUserRegister((int)HADS.SigGen.SigGenDspReg.TriggerCtlReg, 2);
            }
            else
            {
    		    m_SourceApi.WriteUserRegister((int)HADS.SigGen.SigGenDspReg.TriggerCtlReg, 0);
            }

            // A Free source has its trigger-out mask set right away, before the closing Apply.
            // Other sources wait for the parameterless SetTriggerOut.
            if (m_TrigSrc == CRFSTriggerSource.Free)
            {
                SetTriggerOut(m_TrigOut, CRFSTriggerSource.Free);
            }

	        m_SourceApi.Apply();
        }


        /// <summary>
        /// Completes the deferred trigger-out setup for non-Free sources using the cached values.
        /// For Free it does nothing, because SetupTrigger already handled it.
        /// </summary>
        public void SetTriggerOut()
        {
            if (m_TrigSrc != CRFSTriggerSource.Free)
            {
    	        SetTriggerOut(m_TrigOut, m_TrigSrc);
		        m_SourceApi.Apply();
	        }
        }


        /// <summary>
        /// Zeroes every mark of generator 0 and applies, which silences trigger out until a later
        /// SetTriggerOut sets a mark again.
        /// </summary>
        public void ClearTriggerOut()
        {
	        m_MoonstoneTrig0Mask.Mask = 0;
            m_SourceApi.Apply();
        }



        /// <summary>
        /// Runs only when the control register reads 1, the Key setting. Status is read before the
        /// software trigger is sent, so the branches test the state from before the command. If
        /// FreeTrigAccept was already set, Start follows at once.
        /// </summary>
        public void SwTrigger()
        {
	        if (m_SourceApi.ReadUserRegister((int) SigGenDspReg.TriggerCtlReg) == 1)
	        {
                int status = m_SourceApi.TxFpga.Status.Read();

                // Force a SW trigger through
                m_SourceApi.TxFpga.Command.Write((int)Source.SourceCmd.SendSwTrigger);
		        if ((uint)(status & ((int) SourceState.FreeTrigAccept)) > 0)
		        {
                    m_SourceApi.TxFpga.Command.Write((int)Source.SourceCmd.Start);
		        }
		        else if ((uint)(status & ((int)SourceState.FreeTrigSent)) > 0) 
		        {
			        // For a FreeTrigSent state the action depends on the playing segment type: 1
			        // starts at once, 2 (IQ waveform) stops, waits and then starts, and any other
			        // value only gets the software trigger.
			        int segType = m_SourceApi.ReadUserRegister((int)SigGenDspReg.CurrentPlaySeg);
			        if (segType == 1)
			        {
                        m_SourceApi.TxFpga.Command.Write((int)Source.SourceCmd.Start);
			        }
			        else if (segType == 2)	// IQ waveform
			        {
				        // Force miniSeg pointer to be aligned with the
				        // IqWaveformInitSeg
                        m_SourceApi.Command(SourceCommand.Stop);

				        // Now wait for the trigger to start
				        bool timeUp = false;
                        DelayTimer delayTimer = new DelayTimer();
                        // The wait for FreeTrigAccept is bounded by DelayTimer, so the loop stops
                        // after the delay even if the state never appears. The Start runs
                        // either way.
                        delayTimer.SetDelay(2);
				        do 
				        {
                            status = m_SourceApi.TxFpga.Status.Read();
                            timeUp = delayTimer.DelayDone();
				        } while ((int)((int) status & ((int)SourceState.FreeTrigAccept))==0
                                  && (!timeUp));

                        m_SourceApi.TxFpga.Command.Write((int)Source.SourceCmd.Start);

			        }
		        }
	        }
        }


        /// <summary>
        /// Unlike the configuration overload, this one leaves m_TrigSrc unchanged and uses the
        /// Signal.User1 mask instead of generator 0. The mask is cleared first, then TrigMark is
        /// set for External or GlobalTrigger and CtrlMark for Key.
        /// </summary>
        public void SetupTrigger(CRFSTriggerSource trigSource)
        {
            m_SourceApi.Signal.User1.Mask = 0;
	        switch (trigSource)
	        {
		        case CRFSTriggerSource.Free:
			        {
				        m_SourceApi.TriggerSource = Source.TrigSource.Free;

                        //Turn off all markers
                        m_SourceApi.Signal.User1.Mask = 0;
			        }
                        break;
		        case CRFSTriggerSource.External:
                case CRFSTriggerSource.GlobalTrigger:
			        {
				        m_SourceApi.TriggerSource = Source.TrigSource.External;
			        	    switch (m_SharedCCTrigInLine)
                    {
                        case SharedCardCageTrigger.TRIG_1:
                        case SharedCardCageTrigger.Trigger1:
					        m_SourceApi.ExternalTriggerSelect = Source.ExternalTrigger.CardCageTrigger1; 
						    break;
                        case SharedCardCageTrigger.TRIG_2:
                        case SharedCardCageTrigger.Trigger2:
                            m_SourceApi.ExternalTriggerSelect = Source.ExternalTrigger.CardCageTrigger2; 
						    break;
                    }
                        m_SourceApi.Signal.User1.TrigMark = 1;
			        }
                        break;
		        case CRFSTriggerSource.Key:
			        {
				        m_SourceApi.TriggerSource = Source.TrigSource.OtherSource;
				        m_SourceApi.Signal.User1.CtrlMark = 1;
           
			        }
			        break;
		        default:
			        {
			        }
			        break;
	        }
            m_SourceApi.Apply();
	        // Clearing pending FreeTrigSent events after Apply means a later WaitForTrigger waits
	        // for an event raised after this setup.
	        m_SourceApi.ClearEvents(SourceEvent.FreeTrigSent);

	        // Uses the same register coding as the configuration overload: Key is 1, Free is 2,
	        // others are 0.
	        if (trigSource == CRFSTriggerSource.Key)
	        {
		        m_SourceApi.WriteUserRegister((int) SigGenDspReg.TriggerCtlReg, 1);
	        }
	        else if (trigSource == CRFSTriggerSource.Free)
	        {
		        m_SourceApi.WriteUserRegister((int) SigGenDspReg.TriggerCtlReg, 2);
	        }
	        else
	        {
		        m_SourceApi.WriteUserRegister((int) SigGenDspReg.TriggerCtlReg, 0);
	        }
        }


        /// <summary>
        /// Blocks on FreeTrigSent for every source except Free, which returns at once. No timeout
        /// is given here.
        /// </summary>
        public void WaitForTrigger(CRFSTriggerSource trigSource)
        {
	        if (trigSource != CRFSTriggerSource.Free)
	        {
                m_SourceApi.WaitForEvent(SourceEvent.FreeTrigSent);
	        }
        }

        /// <summary>
        /// Passes the selection taken from segment 0 in InitTrigInTrigOut, or Sequence after Init
        /// or ShutdownTrigger.
        /// </summary>
        public void SetTriggerOut(CRFSTriggerOutput trigOut, CRFSTriggerSource trigSource)
        {
            SetTriggerOut(trigOut, trigSource, m_TriggerOutSelection);
        }

        /// <summary>
        /// Edits generator 0's mask, and only the valid user-defined branch calls Apply, so other
        /// paths rely on the caller to apply. A None output clears the whole mask.
        /// </summary>
        public void SetTriggerOut(CRFSTriggerOutput trigOut, CRFSTriggerSource trigSource,
            CRFSTriggerOutSelection trigOutSelection)
        {
            bool enable;
	        if (trigOut != CRFSTriggerOutput.None)
	        {
                // Default selection
                if (trigOutSelection == CRFSTriggerOutSelection.Sequence)
                {
                    // In Sequence mode the mark follows the source: Free sets SequenceMark,
                    // External and GlobalTrigger set TrigMark, and Key sets CtrlMark. Channel and
                    // RFTrigger set nothing.
                    switch (trigSource)
                    {
                        case CRFSTriggerSource.Channel:
                            break;
                        case CRFSTriggerSource.Free:
                            m_MoonstoneTrig0Mask.SequenceMark = 1;
                            break;
                        case CRFSTriggerSource.External:
                        case CRFSTriggerSource.GlobalTrigger:
                            m_MoonstoneTrig0Mask.TrigMark = 1;
                            break;
                        case CRFSTriggerSource.Key:
                            m_MoonstoneTrig0Mask.CtrlMark = 1;
                            break;
                        case CRFSTriggerSource.RFTrigger:// not available in this HW arch
				            break;
                        default:
                            break;
                    }
                }
                else if(trigOutSelection == CRFSTriggerOutSelection.UserDefined)
                {
                    // Routing 1 to 4 picks one data mark bit. For example, routing 3 gives 1 << 2
                    // = 4. Routing 0 or above 4 clears the mask instead. Selections other than
                    // Sequence or UserDefined leave the mask untouched.
                    if (m_UserDefinedDataMarkRouting >= 1 && m_UserDefinedDataMarkRouting <= 4)
                    {
                        m_MoonstoneTrig0Mask.DataMark = 1 << (m_UserDefinedDataMarkRouting - 1);

				        // use level
				        m_SourceApi.TriggerGenerator[0].Level = true;

			            // set stretch
				        m_SourceApi.TriggerGenerator[0].Stretch = 0;

                        // set polarity
                        enable =  (((m_MarkerPolarity >> (m_UserDefinedDataMarkRouting - 1)) & 1) == 0)? false:true;
                        if (enable)
                        {
                            SetTriggerOutPolarity(TriggerOutPolarity.Negative);
                        }
                        else
                        {
                            SetTriggerOutPolarity(TriggerOutPolarity.Positive);
                        }
                        m_SourceApi.Apply();
                    }
                    else
                    {
                        m_MoonstoneTrig0Mask.Mask = 0;
                    }
                }
	        }
	        else
	        {
                m_MoonstoneTrig0Mask.Mask = 0;
	        }
        }

        /// <summary>
        /// Negative writes edge value 1, and Positive or any other value writes 0. No Apply happens
        /// here.
        /// </summary>
        private void SetTriggerInPolarity(TriggerSlope trigPolarity)
        {
            switch (trigPolarity)
	        {
		       case TriggerSlope.Negative:
			        m_SourceApi.TxFpga.SyncControl.TrigEdge = 1;
			        break;
		        case TriggerSlope.Positive:
		        default:
			        m_SourceApi.TxFpga.SyncControl.TrigEdge = 0;
			        break;
	        }
        }
        
        /// <summary>
        /// Negative inverts generator 0's output and Positive does not. Other values leave Invert
        /// unchanged, and the change takes effect on the next Apply.
        /// </summary>
        private void SetTriggerOutPolarity(TriggerOutPolarity trigPolarity)
        {
            switch (trigPolarity)
            {
		        case TriggerOutPolarity.Positive:
		            m_SourceApi.TriggerGenerator[0].Invert = false;
			        break;
		        case TriggerOutPolarity.Negative:
		            m_SourceApi.TriggerGenerator[0].Invert = true;
			        break;
                default:
                    break;
            }
        }

        private SourceApiWrapper m_SourceWrapper;
        /// <summary>
        /// These latches are assigned from outside the class. InitTrigInTrigOut writes 0 to both
        /// and then 1 to the latch matching the granted output line.
        /// </summary>
        public  ManagedLatch SrccTrig1OutMux;
        public  ManagedLatch SrccTrig2OutMux;
        private Source m_SourceApi;
        private T2DifTrigger m_T2DifTrigger;
        private SharedTriggerManager m_SharedTrigMgr;	
        private FeTriggerOutRouter m_FeTriggerOutRouter;
        
        /// <summary>
        /// Holds None when no line is allocated. SetupTrigger reads it to pick the external trigger
        /// input.
        /// </summary>
        private SharedCardCageTrigger m_SharedCCTrigInLine;
        private SharedCardCageTrigger m_SharedCCTrigOutLine;
        /// <summary>
        /// Set from generator 0 in Init. The SetTriggerOut overloads and ClearTriggerOut write
        /// their mark changes through this field.
        /// </summary>
        private Agilent.CommonBaseband.HWControl.SourceMarkMask m_MoonstoneTrig0Mask;
        private CRFSTriggerSource m_TrigSrc;
	    private CRFSTriggerOutput m_TrigOut;
	    private CRFSTriggerOutSelection m_TriggerOutSelection;
        /// <summary>
        /// A 1-based data mark index, where only 1 to 4 select a mark.
        /// </summary>
        private byte m_UserDefinedDataMarkRouting;
        /// <summary>
        /// A bit field where bit n-1 set means routing n drives an inverted, Negative output.
        /// </summary>
        private short m_MarkerPolarity;
    }
}
