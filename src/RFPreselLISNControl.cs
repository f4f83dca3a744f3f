/*
 * Turns LISN configuration properties into a value written to a user-port latch, and sets five
 * board switches. Bind binds the write and read latches and looks up the switches by name.
 * ValidHardware depends only on the first switch, and Init does nothing without it. Configuration
 * setters such as LISNType only store their value; the hardware changes only when ProcessOutput
 * computes and writes the output. ProcessOutput writes either CustomOutput as given or a code
 * derived from the LISN type, user-port line, earth mode and high-pass mode.
 */
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.Physics.Logging;


namespace HADS
{
    public class RFPreselLISNControl : LogicalMeasHW
    {
        #region ManagedLatches
        /// <summary>
        /// WriteOutput drives the write latch; the Input property reads the read latch.
        /// </summary>
        public ManagedLatch UserPortWriteLatch;
        public ManagedLatch UserPortReadLatch;
        #endregion ManagedLatches
        #region Instance Members
        private LISNUserPortDirection m_UserPort1Direction = LISNUserPortDirection.Out;
        private LISNUserPortDirection m_UserPort2Direction = LISNUserPortDirection.Out;
        private LISNPEarth m_ProtectiveEarthMode = LISNPEarth.Radiated;
        /// <summary>
        /// Assigned in Bind with "as", so each is null if the named hardware is missing or of
        /// another type.
        /// </summary>
        private BasicSwitch m_UserPort1DirectionSwitch;
        private BasicSwitch m_UserPort1ModeSwitch;
        private BasicSwitch m_UserPort2DirectionSwitch;
        private BasicSwitch m_UserPort2ModeSwitch;
        private BasicSwitch m_DiagModeSwitch;
        private bool m_DiagMode;
        #endregion Instance members

        private LISNType m_LISNType;
        private bool m_CustomUserPortEnabled;
        private LISNTransceiverMode m_Transceiver1Mode;
        private LISNTransceiverMode m_Transceiver2Mode;
        private UserPortLine m_UserPortLine;
        private bool m_HighPassFilterMode;
        private int m_CustomOutput;
        /// <summary>
        /// Last value written to the port. It starts at 0, so a first write of 0 is skipped unless
        /// m_sync is set.
        /// </summary>
        private int m_CurrentOutput;
        private int m_LastInput;
        private bool m_ValidHardware;
  

        #region Constructors
        public RFPreselLISNControl()
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing RFPreselIOB object");
        }
        #endregion Constructors

        #region Exposed property access functions
        
        public bool ValidHardware
        {
            get
            {
                return m_ValidHardware;
            }
        }
        /// <summary>
        /// On maps to switch position Two and off to One; the switch is written only on change or
        /// under m_sync.
        /// </summary>
        public bool DiagnosticMode
        {
            get
            {
                return m_DiagMode;
            }
            set
            {
                if (m_DiagMode != value || m_sync)
                {
                    m_DiagMode = value;
                    m_DiagModeSwitch.SwitchPosition = (value) ? BasicSwitch.PositionEnum.Two : BasicSwitch.PositionEnum.One;
                }
            }
        }

        /// <summary>
        /// Stored only; it takes effect on the next ProcessOutput.
        /// </summary>
        public LISNType LISNType
        {
            get
            {
                return m_LISNType;
            }
            set
            {
                m_LISNType = value;
            }
        }

        public bool CustomUserPortEnabled
        {
            get
            {
                return m_CustomUserPortEnabled;
            }
            set
            {
                m_CustomUserPortEnabled = value;
            }
        }

        public bool HighPassFilterMode
        {
            get
            {
                return m_HighPassFilterMode;
            }
            set
            {
                m_HighPassFilterMode = value;
            }
        }

        public LISNPEarth ProtectiveEarthMode
        {
            get
            {
                return m_ProtectiveEarthMode;
            }
            set
            {
                m_ProtectiveEarthMode = value;
            }
        }

        /// <summary>
        /// Out maps to switch position Two and In to One.
        /// </summary>
        public LISNUserPortDirection UserPort1Direction
        {
            get
            {
                return m_UserPort1Direction;
            }
            set
            {
                if (m_UserPort1Direction != value || m_sync)
                {
                    m_UserPort1Direction = value;
                    m_UserPort1DirectionSwitch.SwitchPosition = (value == LISNUserPortDirection.Out) ? BasicSwitch.PositionEnum.Two : BasicSwitch.PositionEnum.One;
                }
            }
        }

        public LISNUserPortDirection UserPort2Direction
        {
            get
            {
                return m_UserPort2Direction;
            }
            set
            {
                if (m_UserPort2Direction != value || m_sync)
                {
                    m_UserPort2Direction = value;
                    m_UserPort2DirectionSwitch.SwitchPosition = (value == LISNUserPortDirection.Out) ? BasicSwitch.PositionEnum.Two : BasicSwitch.PositionEnum.One;
                }
            }
        }

        /// <summary>
        /// Data maps to switch position Two and any other mode to One.
        /// </summary>
        public LISNTransceiverMode Transceiver1Mode
        {
            get
            {
                return m_Transceiver1Mode;
            }
            set
            {
                if (m_Transceiver1Mode != value || m_sync)
                {
                    m_Transceiver1Mode = value;
                    m_UserPort1ModeSwitch.SwitchPosition = (value == LISNTransceiverMode.Data) ? BasicSwitch.PositionEnum.Two : BasicSwitch.PositionEnum.One;
                }
            }
        }

        public LISNTransceiverMode Transceiver2Mode
        {
            get
            {
                return m_Transceiver2Mode;
            }
            set
            {
                if (m_Transceiver2Mode != value || m_sync)
                {
                    m_Transceiver2Mode = value;
                    m_UserPort2ModeSwitch.SwitchPosition = (value == LISNTransceiverMode.Data) ? BasicSwitch.PositionEnum.Two : BasicSwitch.PositionEnum.One;
                }
            }
        }

        public UserPortLine UserPortLine
        {
            get
            {
                return m_UserPortLine;
            }
            set
            {
                m_UserPortLine = value;
            }
        }

        public int CustomOutput
        {
            get
            {
                return m_CustomOutput;
            }
            set
            {
                m_CustomOutput = value;
            }
        }

        /// <summary>
        /// Reads the latch on each access rather than returning a cached value.
        /// </summary>
        public int Input
        {
            get
            {
                int v = 0;
                UserPortReadLatch.Get(ref v);
                return (m_LastInput = v);
            }
        }
        #endregion Exposed property access functions

        

        #region public functions
        #region Bind function
        public override void Bind(HardwareManager hwMgr)
        {
            UserPortWriteLatch.Bind(hwMgr);

            UserPortReadLatch.Bind(hwMgr);

            m_UserPort1DirectionSwitch = hwMgr.GetHardware("IOBUserPort1DirectionSwitch") as BasicSwitch;

            m_UserPort1ModeSwitch = hwMgr.GetHardware("IOBUserPort1ModeSwitch") as BasicSwitch;

            m_UserPort2DirectionSwitch = hwMgr.GetHardware("IOBUserPort2DirectionSwitch") as BasicSwitch;

            m_UserPort2ModeSwitch = hwMgr.GetHardware("IOBUserPort2ModeSwitch") as BasicSwitch;

            m_DiagModeSwitch = hwMgr.GetHardware("IOBDiagnosticModeSwitch") as BasicSwitch;

            // Only the first switch decides validity; the other four may still be null here.
            m_ValidHardware = m_UserPort1DirectionSwitch != null;
        }
        #endregion Bind function

        #region initialization function
        /// <summary>
        /// Saves and restores m_sync so that only the default assignments are forced. ProcessOutput
        /// then runs with the caller's sync state. With these defaults and the custom port
        /// disabled, the output computes to 0x1f.
        /// </summary>
        public override void Init()
        {
            if (m_ValidHardware == false) return; // defer initialization until valid hardware found

            bool lastSync = m_sync;
            m_sync = true;

            DiagnosticMode = false;
            LISNType = LISNType.None;
            CustomUserPortEnabled = false;
            UserPort1Direction = LISNUserPortDirection.Out;
            UserPort2Direction = LISNUserPortDirection.Out;
            Transceiver1Mode = LISNTransceiverMode.Power;
            Transceiver2Mode = LISNTransceiverMode.Power;
            UserPortLine = UserPortLine.None;
            ProtectiveEarthMode = LISNPEarth.Radiated;
            HighPassFilterMode = false;
            // Stored for later; it is not written here because CustomUserPortEnabled is false.
            CustomOutput = 0xff;

            m_sync = lastSync;

            ProcessOutput();
        }
        #endregion initialization function
        /// <summary>
        /// CustomOutput is written unchanged when the custom port is enabled; otherwise the code
        /// comes from DetermineOutputValue.
        /// </summary>
        public void ProcessOutput()
        {
            WriteOutput((m_CustomUserPortEnabled) ? m_CustomOutput : this.DetermineOutputValue());
        }

        #endregion public functions
        #region private functions

		/// <summary>
		/// Writes only a changed value unless m_sync is true. Each write waits 5 ms, plus 100 ms
		/// more when a LISN type is set and the custom port is off, for 105 ms in total.
		/// </summary>
		private void WriteOutput(int arg)
		{
			if (m_CurrentOutput != arg || m_sync == true)
			{
				m_CurrentOutput = arg;
				UserPortWriteLatch.Set(arg);
                SystemTimer.Tarry(0.005);
                if (m_LISNType != LISNType.None && m_CustomUserPortEnabled == false)
                {
                    SystemTimer.Tarry(0.100);
                }
			}
		}
        /// <summary>
        /// Each call also forces diagnostic mode off and both ports to Out. With no LISN type the
        /// result is 0x1f. Otherwise the low nibble selects the line: 0xe Neg, 0xd Pos, 0xb
        /// PosAndNeg, 0x7 PosAndNeg2, 0xf None. Bit 0x10 is dropped when earth (or the high-pass
        /// filter in Servicing) is on.
        /// </summary>
        private int DetermineOutputValue()
        {
            DiagnosticMode = false;
            UserPort1Direction = LISNUserPortDirection.Out;
            UserPort2Direction = LISNUserPortDirection.Out;
            if (m_LISNType == LISNType.None) return 0x1f;

            if (m_LISNType == LISNType.Servicing)
            {
                // In Servicing the high-pass mode controls bit 0x10. PosAndNeg and any other value
                // fall through to the None case, giving 0x1f or 0xf.
                switch (m_UserPortLine)
                {
                    default:
				    case UserPortLine.None:	// /DATAg, /DATA2 - ACDC_OUT is High (to avoid audio hum during service)
		                if (m_HighPassFilterMode == false ) return 0x1f;
		                else return 0xf;
				    case UserPortLine.Neg:	// DATAg (No DC blocking)
		                if (m_HighPassFilterMode == false ) return 0x1e;
		                else return 0xe;
				    case UserPortLine.Pos:	// DATA2 (No DC blocking)
		                if (m_HighPassFilterMode == false ) return 0x1d;
		                else return 0xd;
                }
            }
            // Three-phase types earth in Conducted mode and single-phase types in any other mode;
            // unlisted types leave it false. For example, Lisn_50uh_1ph in Radiated mode with line
            // Pos gives 0xd.
            bool protectiveEarth = false;
            switch (m_LISNType)
            {
                case LISNType.Lisn_5uh_3ph:
                case LISNType.Lisn_50uh_3ph:
                    protectiveEarth = (m_ProtectiveEarthMode == LISNPEarth.Conducted);
                    break;
                case LISNType.Lisn_5uh_1ph:
                case LISNType.Lisn_50uh_1ph:
                    protectiveEarth = (m_ProtectiveEarthMode != LISNPEarth.Conducted);
                    break;
            }

            switch (m_UserPortLine)
            {
                case UserPortLine.Neg:
                    if (protectiveEarth == false) return 0x1e;
                    return 0xe;
                case UserPortLine.Pos:
                    if (protectiveEarth == false) return 0x1d;
                    return 0xd;
                case UserPortLine.PosAndNeg:
                    if (protectiveEarth == false) return 0x1b;
                    return 0xb;
                case UserPortLine.PosAndNeg2:
                    if (protectiveEarth == false) return 0x17;
                    return 0x7;
                // Line values not listed share the None case.
                default:
                   
                case UserPortLine.None:
                    if (protectiveEarth == false) return 0x1f;
                    return 0x000f;
            }
        }
        #endregion private 
    }
}
