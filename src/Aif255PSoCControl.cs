/*
 * Drives the PSoC run state machine through latches and reads back its current state, error status
 * and the code revisions of four PSoCs. Each property wraps its latch access in a bounded retry
 * loop that logs each failure. SetPSoCARunState builds on these properties: it writes a target
 * state, then polls the current state and error status until the target is reached, an error is
 * reported or 60 s pass. Bind must precede Init, which checks that every latch is bound.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    public class Aif255PSoCControl : LogicalMeasHW
    {
        public ManagedLatch ml_PSoCATargetRunState;
        public ManagedLatch ml_PSoCACurrentRunState;
        public ManagedLatch ml_PSoCARunStateErrorStatus;
        public ManagedLatch ml_PSoCACodeRevision;
        public ManagedLatch ml_PSoCDCodeRevision;
        public ManagedLatch ml_PSoCMACodeRevision;
        public ManagedLatch ml_PSoCMDCodeRevision;

        /// <summary>
        /// Set by Init when all latches exist and are bound; a failure is reported there as a
        /// must-restart error.
        /// </summary>
        private bool m_ValidHardware;

        /////////////////////////////
        #region Properties
        /////////////////////////////

        public PSoCRunStates TargetPSoCRunState
        {
            get
            {
                byte targetRunState = 0;
                // Each latch access gets up to 10 tries, 0.25 s apart, and every failed try logs a
                // must-restart error. If all tries fail, the getter returns the initial value: 0,
                // or Error_Okay for the error status.
                for (int retry = 0; retry < 10; retry++)
                {
                    if (true == ml_PSoCATargetRunState.Get(ref targetRunState))
                    {
                        break;
                    }

                    insertError(ReportEnumType.MustRestartAnalyzer,
                        "Aif255PSocControl.TargetPSoCRunState() - Latch read failed");

                    SystemTimer.Tarry(0.25);
                }
                return (PSoCRunStates)targetRunState;
            }

            set
            {
                // Write retries mirror the reads, but the setter returns nothing, so a caller such
                // as SetPSoCARunState learns of a failed write only through its later polling.
                byte targetRunState = (byte)value;
                for (int retry = 0; retry < 10; retry++)
                {
                    if (true == ml_PSoCATargetRunState.Set(targetRunState))
                    {
                        break;
                    }

                    insertError(ReportEnumType.MustRestartAnalyzer,
                        "Aif255PSocControl.TargetPSoCRunState() - Latch write failed");

                    SystemTimer.Tarry(0.25);
                }
            }
        }

        public PSoCRunStates CurrentPSoCRunState
        {
            get
            {
                // Starts at 0, so when all ten reads fail the getter reports the run state whose
                // value is 0.
                byte runState = 0;
                for (int retry = 0; retry < 10; retry++)
                {
                    if (true == ml_PSoCACurrentRunState.Get(ref runState))
                    {
                        break;
                    }

                    insertError(ReportEnumType.MustRestartAnalyzer,
                        "Aif255PSocControl.CurrentPSoCRunState() - Latch read failed");

                    SystemTimer.Tarry(0.25);
                }
                return (PSoCRunStates)runState;
            }
        }

        public PSoCRunStateErrorCodes PSoCRunStateErrorStatus
        {
            get
            {
                // Starting from Error_Okay means that when every read fails the status looks
                // clean, and SetPSoCARunState keeps polling instead of stopping on an error.
                byte errorStatus = (byte)PSoCRunStateErrorCodes.Error_Okay;
                for (int retry = 0; retry < 10; retry++)
                {
                    if (true == ml_PSoCARunStateErrorStatus.Get(ref errorStatus))
                    {
                        break;
                    }

                    insertError(ReportEnumType.MustRestartAnalyzer,
                        "Aif255PSocControl.PSoCRunStateErrorStatus() - Latch read failed");

                    SystemTimer.Tarry(0.25);
                }
                return (PSoCRunStateErrorCodes)errorStatus;
            }
        }

        public UInt16 PSoCACodeRevision
        {
            get
            {
                // As with the other revision getters, a revision of 0 is returned when every try
                // fails.
                UInt16 codeRevision = 0;
                for (int retry = 0; retry < 10; retry++)
                {
                    if (true == ml_PSoCACodeRevision.Get(ref codeRevision))
                    {
                        break;
                    }

                    insertError(ReportEnumType.MustRestartAnalyzer,
                        "Aif255PSocControl.PSoCACodeRevision() - Latch read failed");

                    SystemTimer.Tarry(0.25);
                }
                return codeRevision;
            }
        }

        public UInt16 PSoCDCodeRevision
        {
            get
            {
                UInt16 codeRevision = 0;
                for (int retry = 0; retry < 10; retry++)
                {
                    if (true == ml_PSoCDCodeRevision.Get(ref codeRevision))
                    {
                        break;
                    }

                    insertError(ReportEnumType.MustRestartAnalyzer,
                        "Aif255PSocControl.PSoCDCodeRevision() - Latch read failed");

                    SystemTimer.Tarry(0.25);
                }
                return codeRevision;
            }
        }

        public UInt16 PSoCMACodeRevision
        {
            get
            {
                UInt16 codeRevision = 0;
                for (int retry = 0; retry < 10; retry++)
                {
                    if (true == ml_PSoCMACodeRevision.Get(ref codeRevision))
                    {
                        break;
                    }

                    insertError(ReportEnumType.MustRestartAnalyzer,
                        "Aif255PSocControl.PSoCMACodeRevision() - Latch read failed");

                    SystemTimer.Tarry(0.25);
                }
                return codeRevision;
            }
        }

        public UInt16 PSoCMDCodeRevision
        {
            get
            {
                UInt16 codeRevision = 0;
                for (int retry = 0; retry < 10; retry++)
                {
                    if (true == ml_PSoCMDCodeRevision.Get(ref codeRevision))
                    {
                        break;
                    }

                    insertError(ReportEnumType.MustRestartAnalyzer,
                        "Aif255PSocControl.PSoCMDCodeRevision() - Latch read failed");

                    SystemTimer.Tarry(0.25);
                }
                return codeRevision;
            }
        }


        #endregion


        //////////////////////////////////
        #region Public Methods
        //////////////////////////////////

        public Aif255PSoCControl()
        {
            m_ValidHardware = false;
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            ml_PSoCATargetRunState.Bind(hardwareManager);
            ml_PSoCACurrentRunState.Bind(hardwareManager);
            ml_PSoCARunStateErrorStatus.Bind(hardwareManager);
            ml_PSoCACodeRevision.Bind(hardwareManager);
            ml_PSoCDCodeRevision.Bind(hardwareManager);
            ml_PSoCMACodeRevision.Bind(hardwareManager);
            ml_PSoCMDCodeRevision.Bind(hardwareManager);
        }

        public override void Init()
        {
            if (ml_PSoCATargetRunState != null && ml_PSoCATargetRunState.Bound &&
                ml_PSoCACurrentRunState != null && ml_PSoCACurrentRunState.Bound &&
                ml_PSoCARunStateErrorStatus != null && ml_PSoCARunStateErrorStatus.Bound &&
                ml_PSoCACodeRevision != null && ml_PSoCACodeRevision.Bound &&
                ml_PSoCDCodeRevision != null && ml_PSoCDCodeRevision.Bound &&
                ml_PSoCMACodeRevision != null && ml_PSoCMACodeRevision.Bound &&
                ml_PSoCMDCodeRevision != null && ml_PSoCMDCodeRevision.Bound)
            {
                m_ValidHardware = true;
            }

            // Kept apart from the check so that a single error entry covers any missing or unbound
            // latch.
            if (false == m_ValidHardware)
            {
                insertError(ReportEnumType.MustRestartAnalyzer,
                    "Aif255PSoCControl.Init() - Initialization failed. Required hardware does not exist");
            }
        }

        /// <summary>
        /// Returns true at once under simulated hardware, or when the current state already equals
        /// the target, and writes nothing in either case. Otherwise it writes the target and polls;
        /// false means an error status or a timeout, and both are logged before returning.
        /// </summary>
        public bool SetPSoCARunState(PSoCRunStates targetRunState)
        {
            bool success = true;

            if (false == SimulatedHardware)
            {
                PSoCRunStates currentRunState = CurrentPSoCRunState;

                if (currentRunState != targetRunState)
                {
                    TargetPSoCRunState = targetRunState;

                    // The 60 s budget counts from just after the target write. Each poll sleeps
                    // 0.2 s first, so about 300 polls fit, fewer when latch retries add their own
                    // 0.25 s pauses.
                    DelayTimer timeout = new DelayTimer(60.0);

                    while (targetRunState != currentRunState)
                    {
                        SystemTimer.Tarry(0.200);

                        // The error status is checked before the timeout, so an error seen on the
                        // final poll is reported as that error rather than as a timeout.
                        PSoCRunStateErrorCodes runStateError = PSoCRunStateErrorStatus;

                        if (PSoCRunStateErrorCodes.Error_Okay != runStateError)
                        {
                            // The message carries the numeric code, its enum name, the last state
                            // read and the target.
                            insertError(ReportEnumType.MustRestartAnalyzer,
                                String.Format("Aif255PSocControl.SetPSoCARunState() - {0} - {1}" +
                                " error occurred in PSoC run state ({2}) while transitioning to PSoC run state ({3})",
                                (Int32)runStateError, runStateError.ToString("G"), currentRunState, targetRunState));
                            success = false;
                            break;
                        }

                        if (true == timeout.DelayDone())
                        {
                            insertError(ReportEnumType.MustRestartAnalyzer,
                                String.Format("Aif255PSocControl.SetPSoCARunState() - Timeout occurred transitioning to PSoC run state ({0})",
                                targetRunState));
                            success = false;
                            break;
                        }

                        // The state is reread last, so the while condition always tests the
                        // freshest value; reaching the target exits with success still true.
                        currentRunState = CurrentPSoCRunState;
                    }
                }
            }

            return success;
        }

        #endregion
    }
}
