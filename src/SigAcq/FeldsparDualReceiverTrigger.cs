/*
 * Turns one trigger into a group: every trigger call is passed on to each receiver trigger in a
 * list fetched by name from the hardware manager. Bind and ReBind must run first, because they
 * fill the list and look up an optional Aif255DataReceiver. The verify and settle calls stop at
 * the first child that does not return OK and hand back its code. When arming a continuous channel
 * or continuous spectrum trigger, the data receiver's marker is switched over, and ShutdownTrigger
 * sets the marker select back.
 */
using System;
using System.Collections.Generic;
using Agilent.PhysicsServices;
using Agilent.Physics.Tags;
using Agilent.Physics;
using Agilent.PhysicsServices.AlignDataManager;
using Agilent.SAPhysics;
using Agilent.SAPhysics.SA; 
namespace HADS.SigAcq
{
    public class FeldsparDualReceiverTrigger : FeldsparReceiverTrigger
    {
        /// <summary>
        /// Name passed to GetHardwareList to find the child triggers; it must be set before Bind.
        /// </summary>
        public string ReceiverTrigger;

        protected List<FeldsparReceiverTrigger> m_TriggerList;
        protected Aif255DataReceiver m_Aif255DataReceiver;

        public override void Bind( HardwareManager hwMgr )
        {
            ReBind(hwMgr);
        }

        public override bool ReBind(HardwareManager hwMgr)
        {

            // The "as" cast leaves this null when the lookup does not give an Aif255DataReceiver,
            // and every later use checks for null.
            m_Aif255DataReceiver = hwMgr.GetHardware("Aif255DataReceiver") as Aif255DataReceiver;

            m_TriggerList = hwMgr.GetHardwareList<FeldsparReceiverTrigger>(ReceiverTrigger);
            // Reversing the list means every fan-out loop calls the children in the opposite order
            // from the one the hardware manager returns.
            m_TriggerList.Reverse();
            return false;
        }

        public override void SetupInternalTrigger( SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler )
        {
            for ( int i = 0; i < m_TriggerList.Count; i++ )
            {
                m_TriggerList[i].SetupInternalTrigger( trigConfig, chanIdx, abortHandler );
            }
        }

        public override void SetupExternalTrigger( SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler )
        {
            for ( int i = 0; i < m_TriggerList.Count; i++ )
            {
                m_TriggerList[i].SetupExternalTrigger( trigConfig, chanIdx, abortHandler );
            }
        }

        public override void SetupExternalTriggerForList( SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler )
        {
        }

        public override SacqReturnCODE VerifyTriggerArm( SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx )
        {
            SacqReturnCODE ret = SacqReturnCODE.sacqReturnOK;

            // The waiting-to-arm signal is raised before the lock is taken. The finally block
            // unlocks and then clears the signal, so both are undone even on an early return or an
            // exception.
            trigConfig.SignalWaitingToArmTriggerState( true );
            try
            {
                trigConfig.LockTriggerState( SacqTriggerConfig.TriggerStateType.WaitingToArmTrigger );

                for ( int i = 0; i < m_TriggerList.Count; i++ )
                {
                    SacqReturnCODE retTrig = m_TriggerList[i].VerifyTriggerArm( trigConfig, abortHandler, chanIdx );
                    if ( retTrig != SacqReturnCODE.sacqReturnOK )
                    {
                        // Returning here still runs the finally block, and the triggers after this
                        // one are not verified.
                        return retTrig;
                    }
                }

                // This is reached only when every child armed with OK, so a failed child leaves
                // the marker settings untouched.
                if ( m_Aif255DataReceiver != null && trigConfig.TriggerType == TriggerSource.channelFmtContinuous )
                {
                    // The above Continuous Channel Trigger is a "free-run" trigger
                    m_Aif255DataReceiver.MarkerSelect = 5;
                    m_Aif255DataReceiver.MarkerDataNowAction = true;
                }
                else if ( m_Aif255DataReceiver != null && trigConfig.TriggerType == TriggerSource.spectrumContinuous )
                {
                    // The above Continuous Spectrum Trigger is a "free-run" trigger
                    m_Aif255DataReceiver.MarkerSelect = 5;
                    m_Aif255DataReceiver.MarkerDataNowAction = true;
                }
            }
            finally
            {
                trigConfig.UnlockTriggerState( SacqTriggerConfig.TriggerStateType.WaitingToArmTrigger );
                trigConfig.SignalWaitingToArmTriggerState( false );
            }

            return ret;
        }

        public override SacqReturnCODE VerifyTrigger( AbortHandler abortHandler, int chanIdx, int msTimeout )
        {
            for ( int i = 0; i < m_TriggerList.Count; i++ )
            {
                // As in VerifyTriggerArm, the first failing code wins and the remaining children
                // are not checked.
                SacqReturnCODE retTrig = m_TriggerList[i].VerifyTrigger( abortHandler, chanIdx, msTimeout );
                if ( retTrig != SacqReturnCODE.sacqReturnOK )
                {
                    return retTrig;
                }
            }

            return SacqReturnCODE.sacqReturnOK;
        }

        public override void ForceTrigger( int chanIdx )
        {
            for ( int i = 0; i < m_TriggerList.Count; i++ )
            {
                m_TriggerList[i].ForceTrigger( chanIdx );
            }
        }

        public override void ShutdownTrigger()
        {
            for(int i=0;i<m_TriggerList.Count;i++)
            {
                // Besides shutting down, each child has its magnitude trigger unblocked and its
                // FMT cross trigger disabled.
                m_TriggerList[i].ShutdownTrigger();
                m_TriggerList[i].UnblockMagnitudeTrigger();
                m_TriggerList[i].EnableFMTCrossTrigger( false );
            }

            if(m_Aif255DataReceiver != null)
            {
                // Sets the marker select back from the value 5 used for the continuous triggers in
                // VerifyTriggerArm, but only if the data receiver was found.
                m_Aif255DataReceiver.MarkerSelect = 4;
            }
        }

		public override SacqReturnCODE WaitForSettle( SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx )
		{
			SacqReturnCODE ret = SacqReturnCODE.sacqReturnOK;

			for ( int i = 0; i < m_TriggerList.Count; i++ )
			{
				// Children settle one after another, so the total wait is the sum of their waits,
				// up to the first failure.
				SacqReturnCODE retTrig = m_TriggerList[i].WaitForSettle( trigConfig, abortHandler, chanIdx );
				if ( retTrig != SacqReturnCODE.sacqReturnOK )
				{
					return retTrig;
				}
			}

			return ret;
		}

    }

}
