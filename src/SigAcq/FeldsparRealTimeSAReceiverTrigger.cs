/*
 * Drives real-time spectrum analysis triggering on a wideband receiver on top of
 * FeldsparReceiverTrigger. Bind and ReBind look up the receiver named by RTSAReceiver. The setup
 * methods clear the RTSA trigger-detected event and program magnitude triggering and slice counts
 * through m_ReceiverApi. VerifyTriggerArm fires a software trigger for immediate or ready FMT
 * triggers. VerifyTrigger waits for the per-channel event, then polls or waits until the trigger
 * completes or an abort is requested, releasing the abort event on every path after it is taken.
 */
using System.Threading;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.HWControl.RTSA;
using HADS.SigAcq;

namespace HADS.SigAcq
{
	public class FeldsparRealTimeSAReceiverTrigger : FeldsparReceiverTrigger
	{
		/// <summary>
		/// Hardware name looked up in ReBind, so it must be set before Bind; an entry of another
		/// type leaves m_Receiver null.
		/// </summary>
		public string							RTSAReceiver;
		FeldsparWBDIFReceiver					m_Receiver;

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind (hwMgr);
			ReBind (hwMgr);
		}

        /// <summary>
        /// This method may get called when a Core hardware configuration is rebound.
        /// It is the programmer's responsibility to assure that it is safe to call this afte the first bind,
        /// as well as to NOT call Destroy(), because the configuration has already been reconstructed
        /// and not destroyed before rebinding.
        /// Normal destruction happens as part of the HWCapabilitiesContainer class destructor.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
		{
			m_Receiver = hwMgr.GetHardware(RTSAReceiver) as FeldsparWBDIFReceiver;
			return base.ReBind (hwMgr);
		}

        public override void SetupInternalTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
		{
			// Null unless the config is the RTSA subtype, in which case the slice settings below
			// are left unchanged.
			SacqRealTimeSATriggerConfig		rtsaConfig = trigConfig as SacqRealTimeSATriggerConfig;
			
			base.SetupInternalTrigger(trigConfig, chanIdx, abortHandler);
			m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.RTSATriggerDetected);

			// Only a PvT magnitude trigger routes the channel to the FMT magnitude source. Every
			// other type clears the PvT flag, so a setting from an earlier setup does not carry
			// over.
			if( trigConfig.TriggerType == TriggerSource.PvTMagnitude )
            {
                m_ReceiverApi.ReceiverApi.Channels[chanIdx].TriggerSource = ReceiverChannel.TriggerSources.FMTMagnitudeTrigger;
				m_ReceiverApi.ReceiverApi.RTSA.PvTMagnitudeTrigger = true;
			}
			else
			{
				m_ReceiverApi.ReceiverApi.RTSA.PvTMagnitudeTrigger = false;
			}

			if ( rtsaConfig != null )
			{
				// PostTriggerSlices takes UpdatesPerTrigger only under auto swapping and is 0
				// otherwise; both counts are cast to int.
				if ( m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping )
				{
					m_ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices = (int)rtsaConfig.UpdatesPerTrigger;
				}
				else
				{
					m_ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices = 0;
				}
				m_ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices = (int)rtsaConfig.TriggerDelaySlices;
			}
		}

        public override void SetupExternalTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
		{
			SacqRealTimeSATriggerConfig		rtsaConfig = trigConfig as SacqRealTimeSATriggerConfig;

			// The caller's time delay is zeroed before the base setup; RTSA configs get their
			// delay as TriggerDelaySlices below instead.
			trigConfig.TriggerDelaySec = 0;
			base.SetupExternalTrigger(trigConfig, chanIdx, abortHandler);
			m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.RTSATriggerDetected);

			m_ReceiverApi.ReceiverApi.RTSA.PvTMagnitudeTrigger = false;
			
			if ( rtsaConfig != null )
			{
				if ( m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping )
				{
					m_ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices = (int)rtsaConfig.UpdatesPerTrigger;
				}
				else
				{
					m_ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices = 0;
				}

				m_ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices = (int)rtsaConfig.TriggerDelaySlices;
			}
		}

        /// <summary>
        /// Sends the software trigger if one exists.
        /// </summary>
        /// <param name="trigConfig">const reference to the trigger configuration defining the
        ///	parameters for the trigger. </param>
        /// <returns>sacqReturnCode return code indicating success or failure </returns>
        public override SacqReturnCODE VerifyTriggerArm(SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx)
		{
			SacqReturnCODE			retCode = base.VerifyTriggerArm(trigConfig, abortHandler, chanIdx);

			// Paired-sync setups and failed base arms get no software trigger. An FMT magnitude
			// trigger fires only when its state is Ready, an immediate trigger fires every time,
			// and other types never fire.
			if ( retCode == SacqReturnCODE.sacqReturnOK && ! trigConfig.PairedSync)
			{
				if ( trigConfig.TriggerType == TriggerSource.FMTMagnitude )
				{
					if ( m_ReceiverApi.ReceiverApi.RTSA.FMTTriggerState == FMTTriggerStateType.Ready )
					{
						m_ReceiverApi.ReceiverApi.Trigger();
					}
				}
				else if ( trigConfig.TriggerType == TriggerSource.Immediate )
				{
					m_ReceiverApi.ReceiverApi.Trigger ();
				}
			}
			return retCode;
		}

		public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler, int chanIdx, int msTimeout)
		{
			SacqReturnCODE			retCode = SacqReturnCODE.sacqReturnOK;

			bool isProductionAbort = false;

			//Adding check for FMTMagnitudeTrigger
			if(m_ReceiverApi.ReceiverApi.Channels[chanIdx].TriggerFMTCondition != ReceiverChannel.TriggerConditionsForFMT.None)
			{
				if(m_ReceiverApi.ReceiverApi.RTSA.FMTTriggerState == FMTTriggerStateType.Ready)
				{
					if(chanIdx == 0)
					{
						retCode = VerifyEvent(abortHandler, ReceiverEvents.RTSATriggerCHA, msTimeout);
					}
					else
					{
						retCode = VerifyEvent(abortHandler, ReceiverEvents.RTSATriggerCHB, msTimeout);
					}
					m_ReceiverApi.ReceiverApi.RTSA.FMTTriggerState = FMTTriggerStateType.Waiting;
				}
			}
			else
			{
				if (chanIdx == 0)
				{
					retCode = VerifyEvent(abortHandler, ReceiverEvents.RTSATriggerCHA, msTimeout);
				}
				else
				{
					retCode = VerifyEvent(abortHandler, ReceiverEvents.RTSATriggerCHB, msTimeout);
				}
			}

			try
			{
				// A production abort returns ABORTED at once; the finally block still releases the
				// abort event.
				AutoResetEvent abortEvent = abortHandler.getAbortEvent(ref isProductionAbort);
				if (isProductionAbort)
				{
					retCode = SacqReturnCODE.sacqReturnABORTED;
					return retCode;
				}

				// Without auto swapping, the code polls the FMT or RTSA trigger until it reports
				// true or an abort is requested. With auto swapping, only FMT or PvT magnitude
				// triggers wait on m_Receiver.
				if ( ! m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping )
				{
					if (m_ReceiverApi.ReceiverApi.Channels[chanIdx].TriggerFMTCondition != ReceiverChannel.TriggerConditionsForFMT.None)
					{
						do
						{
							if(abortHandler.abortRequested())
								break;
						}while(!m_ReceiverApi.ReceiverApi.PollFMTTrigger(abortEvent));
					}
					else
					{
						do
						{
							if(abortHandler.abortRequested())
								break;
						}while(!m_ReceiverApi.ReceiverApi.PollRTSATrigger(abortEvent));
					}
				}
				else if (m_ReceiverApi.ReceiverApi.Channels[chanIdx].TriggerFMTCondition != ReceiverChannel.TriggerConditionsForFMT.None
						|| m_ReceiverApi.ReceiverApi.RTSA.PvTMagnitudeTrigger)
				{
					m_Receiver.WaitForRTSATrigger(abortHandler);
				}

				// An abort requested at any point replaces the event result with ABORTED.
				if(abortHandler.abortRequested())
				{
					retCode = SacqReturnCODE.sacqReturnABORTED;
				}
			}
			finally
			{
				abortHandler.releaseAbortEvent();
			}

			return retCode;
		}
	}
}
