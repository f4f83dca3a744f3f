using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Drives the board's programmable-logic image state machine through four latches: command,
    /// state, error code and register address.
    /// </summary>
    public class ManzanitaImageApi : LogicalMeasHW
    {
        public ManagedLatch ml_ApiCommand;
        public ManagedLatch ml_CurrentState;
        public ManagedLatch ml_ErrorCode;
        public ManagedLatch ml_CurrentRegisterAddress;

        // Commands which preserve WFG and WFM FPGA registers, but not EEPROM. In contrast, *Factory version
        // commands clear the WFG and WFM FPGA registers
        public enum ManzanitaImageApiCommands
        {
            Abort                       = 0,    // abort any currently running command
            ReadImageAndComputeHash     = 1,
            LoadImageFromEeprom         = 6,
            CopyImageToEeprom           = 9
        }

        // Command state machine states
        public enum ManzanitaImageApiStates
        {
            Idle        = 0,
            Start       = 1,
            Open_Write  = 2,
            Read_Write  = 3,
            Close       = 4,
            Open_Read   = 5,
            Load        = 6
        }

        /// <summary>
        /// The raw byte is cast directly, so a state value outside the enum is returned as an
        /// unnamed number.
        /// </summary>
        public ManzanitaImageApiStates CurrentState
        {
            get
            {
                byte data = 0;
                ml_CurrentState.Get(ref data);
                return (ManzanitaImageApiStates)data;
            }
        }

        public ManzanitaImageApiCommands ApiCommand
        {
            set
            {
                ml_ApiCommand.Set( (byte)value );
            }
        }

        public PSoCStandardErrorCodes ErrorStatus { 
            get
            {
                byte data = 0;
                ml_ErrorCode.Get(ref data);
                return (PSoCStandardErrorCodes)data;
            }
        }

        public byte CurrentRegisterAddress
        {
            get
            {
                byte data = 0;
                ml_CurrentRegisterAddress.Get(ref data);
                return data;
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
           ml_ApiCommand.Bind(hardwareManager);
           ml_CurrentState.Bind(hardwareManager);
           ml_ErrorCode.Bind(hardwareManager);
           ml_CurrentRegisterAddress.Bind(hardwareManager);
        }

        /// <summary>
        /// Returns false after reporting an error if the state machine does not become idle or
        /// reports an error. It can block for about 10 seconds in the worst case.
        /// </summary>
        public bool LoadImageFromEeprom()
        {
            DelayTimer dt = new DelayTimer();

            // Wait for Manzanita's image state machine to hit idle before executing any
            // FPGA image commands. But do not wait any longer than 5 seconds.

            if (CurrentState != ManzanitaImageApiStates.Idle)
            {
                // A command already in progress is aborted first so the load starts from the idle
                // state.
                ApiCommand = ManzanitaImageApiCommands.Abort;
                dt.SetDelay(5);
                // Polls every 60 ms until idle, giving up after 5 seconds.
                while (CurrentState != ManzanitaImageApiStates.Idle)
                {
                    SystemTimer.Tarry(.06);

                    if (dt.DelayDone())
                    {
                        insertError(HADS.Manzanita.ManzanitaErrorEnums.ErrorType, "ManzanitaImageApi.LoadImageFromEeprom() - Manzanita image state machine failed to reach idle state. Cannot execute load operation");
                        return false;
                    }
                }
            }

            ApiCommand = ManzanitaImageApiCommands.LoadImageFromEeprom;

            // Wait for the Manzanita's image state machine to hit idle before reading
            // the error status register. Manzanita will spend at least 0.05 seconds in the load state.
            // Wait at least 60 milliseconds for the hardware to react to the command.

            SystemTimer.Tarry(.06);

            // Checking once before polling skips the timer when the load has already finished.
            if (CurrentState != ManzanitaImageApiStates.Idle)
            {
                dt = new DelayTimer(5); // wait at most 5 seconds for load command to complete

                while (CurrentState != ManzanitaImageApiStates.Idle)
                {
                    SystemTimer.Tarry(.06);

                    if (dt.DelayDone())
                    {
                        insertError(HADS.Manzanita.ManzanitaErrorEnums.ErrorType, "ManzanitaImageApi.LoadImageFromEeprom() - Load operation did not complete successfully. Manzanita image state machine failed to reach idle state");
                        return false;
                    }
                }
            }

            // The error code is read only once the state machine is idle, so it belongs to the
            // finished command.
            PSoCStandardErrorCodes errorStatus = this.ErrorStatus;
            if (errorStatus != PSoCStandardErrorCodes.Error_Okay)
            {
                insertError(HADS.Manzanita.ManzanitaErrorEnums.ErrorType, "ManzanitaImageApi.LoadImageFromEeprom() - Load operation did not complete successfully. The following error was reported: " + errorStatus.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same sequence as the load: abort to idle, issue the command, wait for idle, then check
        /// the error code. The fixed 4 s wait plus up to 5 s of polling can block for about 14
        /// seconds.
        /// </summary>
        public bool SaveImageToEeprom()
        {
            DelayTimer dt = new DelayTimer();

            // Wait for Manzanita's image state machine to hit idle before executing any
            // FPGA image commands. But do not wait any longer than 5 seconds.

            if (CurrentState != ManzanitaImageApiStates.Idle)
            {
                ApiCommand = ManzanitaImageApiCommands.Abort;
                dt.SetDelay(5);
                while (CurrentState != ManzanitaImageApiStates.Idle)
                {
                    SystemTimer.Tarry(.06);

                    if (dt.DelayDone())
                    {
                        insertError(HADS.Manzanita.ManzanitaErrorEnums.ErrorType, "ManzanitaImageApi.SaveImageToEeprom() - Manzanita image state machine failed to reach idle state. Cannot execute save operation");
                        return false;
                    }
                }
            }

            ApiCommand = ManzanitaImageApiCommands.CopyImageToEeprom;

            // Wait for the Manzanita's image state machine to hit idle before reading
            // the error status register. Save operation to EEPROM can take up to four seconds.

            SystemTimer.Tarry(4);

            if (CurrentState != ManzanitaImageApiStates.Idle)
            {
                dt = new DelayTimer(5); // wait at most 5 seconds for save command to complete

                while (CurrentState != ManzanitaImageApiStates.Idle)
                {
                    SystemTimer.Tarry(.06);

                    if (dt.DelayDone())
                    {
                        insertError(HADS.Manzanita.ManzanitaErrorEnums.ErrorType, "ManzanitaImageApi.SaveImageToEeprom() - Save operation did not complete successfully. Manzanita image state machine failed to reach idle state");
                        return false;
                    }
                }
            }

            PSoCStandardErrorCodes errorStatus = this.ErrorStatus;
            if (errorStatus != PSoCStandardErrorCodes.Error_Okay)
            {
                insertError(HADS.Manzanita.ManzanitaErrorEnums.ErrorType, "ManzanitaImageApi.SaveImageToEeprom() - Save operation did not complete successfully. The following error was reported: " + errorStatus.ToString());
                return false;
            }

            return true;
        }
    }
}
