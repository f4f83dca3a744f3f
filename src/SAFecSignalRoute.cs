using System;
using System.Collections;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.Logging;
using HADS.SigAcq;
using Agilent.Physics.USBInstrumentMonitor;

namespace HADS
{
	// Describes the front end signal routing decisions for Parrot and Stingray 
    public class SAFecSignalRoute : FESignalRoute
    {
        protected FrontEnd m_FrontEnd;
        protected SAFecHopRam m_FecHopRam;
        protected SecondLO m_SecondLO;
        protected IFMuxSignalRoute m_IFMuxSignalRoute;
        protected SwitchedIFFilter m_SwitchedIFFilter;
        protected ExternalMixLo m_ExternalMixLo;
        protected BasicSwitch m_WBFrontEndFilterBypass;

        private BasicSwitch			m_RFCalInputSwitch;
		private BasicSwitch			m_DCSwitch;
        private InputSwitchBypass   m_InputBypassSwitch;
        private Gain				m_MechAtten;
        private HardwareStatistics	m_hardwareStatistics;
        private RFIOControl         m_RFIOControl;
        private RFIO8Control        m_RFIO8Control;
        private RFIO8RxPath         m_RFIO8RxPath;
        private GainScheduler       m_GainScheduler;
		private Gain				m_FrontEndAttenuator;
        private LOFilterOnFrontEnd  m_LOFilterOnFrontEnd;
        private ToronadoTrigger     m_ToronadoTrigger;

		private InputRouteSelectEnum	m_InputRoute;
		private CouplingRouteSelectEnum m_CouplingRoute;
        private MechAttenBypassSwitch m_MechAttenBypass;
        private bool m_lowBandSwitchBypassed;
        private bool m_mechAttenBypassed;
        private bool m_AutoFEGainEnabled;
        private double m_AutoFEGain;

		public SAFecSignalRoute()
		{
			PhysicsTrace.Trace(TraceEventType.Information, "Constructing SAFecSignalRoute object");
		}

        /// <summary>
        /// Only a false value has an effect; setting true leaves the trigger's frame sync as it is.
        /// </summary>
        public override bool SignalPathDependencies
        {
            set
            {
                if (!value)
                {
                    if (null != m_ToronadoTrigger)
                    {
                        // The FEC is one of the things Toronado can sync to frame boundaries,
                        // so tell the Toronado trigger that the FEC paths are decoupled
                        // (ie, changes to the input paths can be made without needing Toronado's help.)
                        m_ToronadoTrigger.DisableFrameSync();
                    }
                }
            }
        }
        
        /// <summary>
        /// Provides control over the internal input routing.  In the
        /// past this was used to route between user input port and the
        /// internal CAL port.  In the new design, the CAL port is
        /// also used for TSQ.
        /// </summary>
        public override InputRouteSelectEnum InputRoute
		{
			get
			{
				return m_InputRoute;
			}
			set
			{
				// m_sync forces the hardware write even when the requested route equals the cached
				// one; Init relies on this to push every route to the switches once.
				if( value != m_InputRoute || m_sync == true)
				{
					// Without a cal input switch nothing is written and m_InputRoute keeps its old
					// value, so the getter never reports a route the hardware could not take.
					if (m_RFCalInputSwitch != null)
					{
						switch ( value )
						{
							case InputRouteSelectEnum.Cal:
								m_RFCalInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
								m_hardwareStatistics.IncrementCalSwitch();
								break;

							case InputRouteSelectEnum.UserInput:
							// Any value other than Cal opens the switch the same way as UserInput,
							// but m_InputRoute still stores the exact value passed in.
							default:
								m_RFCalInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
								m_hardwareStatistics.IncrementCalSwitch();
								break;
						}
						m_InputRoute = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets the InputRouteSelectEnum as a well formed array of enum objects.
		/// </summary>
		public override InputRouteSelectEnum[] InputRouteOptions
		{
			get { return (InputRouteSelectEnum[])Enum.GetValues(typeof(InputRouteSelectEnum)); }
		}

		public override CouplingRouteSelectEnum CouplingRoute
		{
			get
			{
				return m_CouplingRoute;
			}
			set
			{
				if( value != m_CouplingRoute || m_sync == true)
				{
					// Compare the current and new coupling to see if anything has changed.  
					if ( m_DCSwitch != null )
					{
						switch ( value )
						{
							// DC coupling opens the DC switch and AC closes it; any unlisted value
							// is treated as AC for the switch while the passed value is cached.
							case CouplingRouteSelectEnum.DC:
								m_DCSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
								m_hardwareStatistics.IncrementCouplingSwitch();
								break;

							case CouplingRouteSelectEnum.AC:
							default:
								m_DCSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
								m_hardwareStatistics.IncrementCouplingSwitch();
								break;
						}
						m_CouplingRoute = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets the CouplingRouteSelectEnum as a well formed array of enum objects.
		/// </summary>
		public override CouplingRouteSelectEnum[] CouplingRouteOptions
		{
			get { return (CouplingRouteSelectEnum[])Enum.GetValues(typeof(CouplingRouteSelectEnum)); }
		}

		public override double MechAttenValueInDB
		{
			get 
			{ 
				// When no mechanical attenuator is bound, this reports 70 dB rather than 0.
				double inputAttenuation = 70;

				if (m_MechAtten != null)
				{
					inputAttenuation = this.m_MechAtten.CurrentValueInDB;
				}

				return inputAttenuation; 
			}

			set 
			{ 
				// Set the attenuation for the mechanical attenuator 
				if (this.m_MechAtten != null)
				{
					this.m_MechAtten.CurrentValueInDB = value;
				}
			}
		}


		public override FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
		{ 
			get 
			{ 
				// With no front end bound, the getter reports bypass and the setter is ignored, so
				// callers see a consistent unattenuated route.
				if (this.m_FrontEnd == null)
				{
					return FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
				}

				return this.m_FrontEnd.ElecAttenRoute;
			}
			
			set 
			{ 
				if (this.m_FrontEnd != null)
				{
					this.m_FrontEnd.ElecAttenRoute = value;
				}
			}
		}

		/// <summary>
		/// Gets the ElecAttenRouteSelectEnum as a well formed array of enum objects.
		/// </summary>
		public override FESignalRoute.ElecAttenRouteSelectEnum[] ElecAttenRouteOptions
		{
			get { return (FESignalRoute.ElecAttenRouteSelectEnum[])Enum.GetValues(typeof(FESignalRoute.ElecAttenRouteSelectEnum)); }
		}


		public override double ElecAttenValueInDB
		{ 
			get 
			{
				// With no front end bound, this reports 0 dB and writes are dropped.
				if (this.m_FrontEnd == null)
				{
					return 0.0;
				}

				return this.m_FrontEnd.ElecAttenValueInDB;
			}
			set 
			{ 
				if (this.m_FrontEnd != null)
				{
					this.m_FrontEnd.ElecAttenValueInDB = value;
				}
			}
		}


		/// <summary>
		/// These auto gain values are only cached here; no hardware is written by this property or
		/// by AutoFEGainEnabled.
		/// </summary>
		public override double AutoFEGainValueInDB
		{
			get 
			{
				return m_AutoFEGain;
			}
			set 
			{
				m_AutoFEGain = value;
			}
		}

		public override bool AutoFEGainEnabled
		{
			get
			{
				return m_AutoFEGainEnabled;
			}

			set
			{
				m_AutoFEGainEnabled = value;
			}
		}


		public override FESignalRoute.PreampRouteSelectEnum PreampRoute
		{ 
			get 
			{ 
				if (this.m_FrontEnd == null)
				{
					return FESignalRoute.PreampRouteSelectEnum.PreampBypass;
				}

				return this.m_FrontEnd.PreampRoute;
			}
			set 
			{ 
				if (this.m_FrontEnd != null)
				{
					this.m_FrontEnd.PreampRoute = value;
				}
			}
		}

		/// <summary>
		/// Gets the PreampRouteSelectEnum as a well formed array of enum objects.
		/// </summary>
		public override FESignalRoute.PreampRouteSelectEnum[] PreampRouteOptions
		{
			get { return (FESignalRoute.PreampRouteSelectEnum[])Enum.GetValues(typeof(FESignalRoute.PreampRouteSelectEnum)); }
		}


		
		public double FrontEndAttenValueInDB
		{
			get 
			{ 
				// When no front end attenuator is bound, this reports 70 dB, matching the
				// mechanical attenuator default.
				double attenuation = 70;

				if (m_FrontEndAttenuator != null)
				{
					attenuation = this.m_FrontEndAttenuator.CurrentValueInDB;
				}

				return attenuation; 
			}
			set 
			{ 
				// Set the attenuation for the front end attenuator 
				if (this.m_FrontEndAttenuator != null)
				{
					this.m_FrontEndAttenuator.CurrentValueInDB = value;
				}
			}
		}

		public override ECalRouteSelectEnum ECalRoute
		{
			get
			{
				if (this.m_FrontEnd == null)
				{
					return ECalRouteSelectEnum.FEInput;
				}

				return this.m_FrontEnd.ECalRoute;
			}
			set
			{
				if (this.m_FrontEnd != null)
				{
					this.m_FrontEnd.ECalRoute = value;
				}
			}
		}

		/// <summary>
		/// Gets the ECalRouteSelectEnum as a well formed array of enum objects.
		/// </summary>
		public override ECalRouteSelectEnum[] ECalRouteOptions
		{
			get { return (ECalRouteSelectEnum[])Enum.GetValues(typeof(ECalRouteSelectEnum)); }
		}

		public override MixFreqBandRouteSelectEnum MixFreqBandRoute
		{
			get
			{
				// InvalidBand is the band reported when no front end is bound.
				if (this.m_FrontEnd == null)
				{
					return MixFreqBandRouteSelectEnum.InvalidBand;
				}

				return this.m_FrontEnd.MixFreqBandRoute;
			}
			set
			{
				if (this.m_FrontEnd != null)
				{
					this.m_FrontEnd.MixFreqBandRoute = value;
				}

				if (this.m_SecondLO != null)
				{
                    // This reads the band back through the getter, so it follows what the front
                    // end holds; with no front end the getter gives InvalidBand and the main
                    // output is turned off.
                    if (MixFreqBandRouteSelectEnum.RFBand0 == this.MixFreqBandRoute)
                    {
                        this.m_SecondLO.SecondLOMainOutput = true;
                    }
                    else
                    {
                        this.m_SecondLO.SecondLOMainOutput = false;
                    }
				}
			}
		}

		/// <summary>
		/// Gets the MixFreqBandRouteSelectEnum as a well formed array of enum objects.
		/// </summary>
		public override MixFreqBandRouteSelectEnum[] MixFreqBandRouteOptions
		{
			get { return (MixFreqBandRouteSelectEnum[])Enum.GetValues(typeof(MixFreqBandRouteSelectEnum)); }
		}

		/// <summary>
		/// Gets and sets the Route for the Aux IF out is stingray; In stingray the 
		/// Aux IF out will be FrontEnd IF, 10 MHz IF and 25 MHz IF.
		/// </summary>
		public AuxIFOutType AuxIFOutType
		{
			get 
			{ 
				if (m_IFMuxSignalRoute == null)
				{
					return AuxIFOutType.FE_IF;
				}

				return m_IFMuxSignalRoute.AuxIFOutputMux; 
			}
			set 
			{ 
				if (m_IFMuxSignalRoute != null)
				{
					m_IFMuxSignalRoute.AuxIFOutputMux = value;
				}
			}
		}
        public override bool LowBandSwitchBypassed
        {
            get
            {
                return m_lowBandSwitchBypassed;
            }
        }
        public override bool MechAttenBypassed
        {
            get
            {
                return m_mechAttenBypassed;
            }
        }
		public FrontEnd FrontEnd
		{
			get
			{
				return m_FrontEnd;
			}
		}

		public override double SystemDelay
		{
			get 
			{
				// The delay is looked up for the band, electronic attenuator and preamp routes in
				// effect now, so it changes whenever any of them is set.
				return this.GetSystemDelay(this.MixFreqBandRoute, this.ElecAttenRoute, this.PreampRoute);
			}
		}

		/// <summary>
		/// Every lookup uses "as", so a part that is absent or of another type leaves its field
		/// null; the rest of this class checks each part before use.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind (hwMgr);

			//Get some objects from the HardwareManager
			this.m_RFCalInputSwitch = hwMgr.GetHardware("RFCalInputSwitch") as BasicSwitch;
			this.m_DCSwitch = hwMgr.GetHardware("DCSwitch") as BasicSwitch;
            this.m_InputBypassSwitch = hwMgr.GetHardware("InputSwitchBypass") as InputSwitchBypass;
            this.m_MechAttenBypass = hwMgr.GetHardware("MechanicalAttenuatorBypassSwitch") as MechAttenBypassSwitch;
			this.m_MechAtten = hwMgr.GetHardware("MechAttenuator") as Gain;
			this.m_FrontEnd = hwMgr.GetHardware("FrontEnd") as FrontEnd;
			this.m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLO;
            this.m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
            
            // Stingray-only components
			this.m_IFMuxSignalRoute = hwMgr.GetHardware("IFMuxSignalRoute") as IFMuxSignalRoute;
			this.m_SwitchedIFFilter = hwMgr.GetHardware("SwitchedIFFilter") as SwitchedIFFilter;
			this.m_ExternalMixLo = hwMgr.GetHardware("ExternalMixLo") as ExternalMixLo;

            // Parrot-only components
            this.m_FecHopRam = hwMgr.GetHardware("FECHopRam") as SAFecHopRam;
            this.m_RFIOControl = hwMgr.GetHardware( "RFIOControl" ) as RFIOControl;

            // RFIO8_RACK-specific components.
            this.m_RFIO8Control = hwMgr.GetHardware("RFIO8Control") as RFIO8Control;
            this.m_RFIO8RxPath  = hwMgr.GetHardware("RFIO8RxPath") as RFIO8RxPath;
            
            // Peyton-specific components.
            this.m_GainScheduler = hwMgr.GetHardware("GainScheduler") as GainScheduler;
            this.m_LOFilterOnFrontEnd = hwMgr.GetHardware("LOFilterOnFrontEnd") as LOFilterOnFrontEnd;
            this.m_WBFrontEndFilterBypass = hwMgr.GetHardware("WBFrontEnd500MHzFilterSwitch") as BasicSwitch;

            // Generic components.
            this.m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
		}

        /// <summary>
        /// Only the RFIO8 pair is looked up again here; every other bound part stays as Bind left
        /// it.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            this.m_RFIO8Control = hwMgr.GetHardware("RFIO8Control") as RFIO8Control;
            this.m_RFIO8RxPath = hwMgr.GetHardware("RFIO8RxPath") as RFIO8RxPath;

            return false;
        }

        /// <summary>
        /// m_sync stays true for every setter below so each one writes the hardware even if the
        /// cached value already matches; it has to be cleared again afterwards or later writes
        /// would never skip unchanged values.
        /// </summary>
        public override void Init()
        {
            m_sync = true;
            InputRoute = InputRouteSelectEnum.UserInput;
            CouplingRoute = CouplingRouteSelectEnum.AC;
            ECalRoute = ECalRouteSelectEnum.FEInput;
            ElecAttenRoute = ElecAttenRouteSelectEnum.ElecAttenBypass;
            PreampRoute = PreampRouteSelectEnum.PreampBypass;
            MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
            AutoFEGainEnabled = false;
            AutoFEGainValueInDB = 0;
            m_sync = false;
        }

        public override void PreviewFullSweep(SweepSegmentInfo[] segments)
        {
        }

        public override void InitializeFullSweep(SweepSegmentInfo[] segments)
        {
        }

		/// <summary>
		/// Setup the front end for sweep
		/// </summary>
        public override void SetupSweep(SweepSegmentInfo segmentInfo)
		{
            // With no LO segments the band, second LO frequency, auto gain and preamp settings
            // from the previous sweep stay in place.
            if (segmentInfo.LOSegments.Count > 0)
            {
			    SetupSignalRoute(segmentInfo);
            }

            // Setup the FEC hop RAM (Everything except RF IO or external Hybrid Switch.)
            if (null != m_FecHopRam)
            {
                m_FecHopRam.SetupSweep(segmentInfo);
            }

            if (null != m_SwitchedIFFilter)
            {
                // The switched IF filter is only set up for RFBand0; for every other band IMLO
                // nulling is turned off instead.
                if (MixFreqBandRouteSelectEnum.RFBand0 == segmentInfo.MixFreqBandRoute)
                {
                    this.m_SwitchedIFFilter.SetupSweep(segmentInfo);
                }
                else
                {
                    this.m_SwitchedIFFilter.set_IMLONullingOff();
                }
            }
            else
            {
				PhysicsTrace.Trace( TraceEventType.Information, "SAFecSignalRoute::SetupSweep: The SwitchedIFFilter is null!" );
            }

			// The external mixer LO is only set up when an IF mux is also bound; otherwise the
			// trace reports it as null even when it is present.
			if(null != m_ExternalMixLo && null != m_IFMuxSignalRoute)
			{
				m_ExternalMixLo.SetupSweep(segmentInfo);
			}
			else
			{
				PhysicsTrace.Trace( TraceEventType.Information, "SAFecSignalRoute::SetupSweep: The ExternalMixLo is null!" );
			}
		}

        public override void Launch()
        {
            // Request a FEC trigger
            if (null != m_FecHopRam)
            {
                // The FEC hop RAM is reset at launch so the sweep starts from its first hop.
                m_FecHopRam.ResetSweep();
            }

            if (null != m_RFIOControl)
            {
                // Reset the pointer on the RFIO hoprams at the end of the sweep
                m_RFIOControl.Reset();
            }
        }

		/// <summary>
		/// Sets up the front end signal route.
		/// </summary>
        public override void SetupFESignalRoute(FESignalRouteConfig feConfig)
        {
            // Check for the IMLO route
            switch (feConfig.SignalInput)
            {
                // All cal-style inputs share one route: front end input, internal cal port and the
                // main IF.
                case SignalInput.CalChoppingDifferenced:
                case SignalInput.CalChoppingSensitivity:
                case SignalInput.Intern:
                case SignalInput.BESFixedFrequency:
                    {
                        // Select the FE CAL route
                        ECalRoute = FESignalRoute.ECalRouteSelectEnum.FEInput;
                        InputRoute = FESignalRoute.InputRouteSelectEnum.Cal;
                        feConfig.IFMuxInput = IFMuxInput.MainIF;
                        break;
                    }
                case SignalInput.Calibrator:
                    {
                        // Select the Ecal route
                        ECalRoute = FESignalRoute.ECalRouteSelectEnum.ECal;

                        feConfig.IFMuxInput = IFMuxInput.MainIF;

                        break;
                    }
                case SignalInput.IqInput:
                    {
                        // Select the Ecal route
                        ECalRoute = FESignalRoute.ECalRouteSelectEnum.ECal;

                        feConfig.IFMuxInput = IFMuxInput.MainIF;

                        break;
                    }
                // The direct IF input only changes the IF mux; the ECal and input routes keep
                // whatever the previous configuration set.
                case SignalInput.DirectIFInput250:
                    {
                        feConfig.IFMuxInput = IFMuxInput.AuxIF;

                        break;
                    }
                        
                case SignalInput.Input:
                default:
                {
                    // Select for Input route.
                    ECalRoute = FESignalRoute.ECalRouteSelectEnum.FEInput;
                    InputRoute = FESignalRoute.InputRouteSelectEnum.UserInput;

                    // Select for Main IF by default
                    feConfig.IFMuxInput = IFMuxInput.MainIF;
                    break;
                }
            }

            // RFIO routing runs before the external switch box setup so that, when both apply, the
            // switch box state is the one left in the hardware.
            if ( null != m_RFIOControl )
            {
                this.SetupRFIOSignalInPath( feConfig );
            }

            // Any signal input path scenarios that involve an external switch box need to take
            // precedence over the RFIO control...
            this.SetupExtSwitchBoxSignalInPath( feConfig );

            if (feConfig.DCCoupled)
            {
                // Select the DC route
                CouplingRoute = FESignalRoute.CouplingRouteSelectEnum.DC;
            }
            else
            {
                // AC route by default
                CouplingRoute = FESignalRoute.CouplingRouteSelectEnum.AC;
            }
            // The auto gain flag is stored before it is tested below, so the test uses this
            // configuration's value.
            AutoFEGainEnabled = feConfig.AutoFEGainEnabled;
            AutoFEGainValueInDB = feConfig.AutoFEGain;
            
            // With auto gain enabled the attenuators and the electronic attenuator route are left
            // untouched here; the gain scheduler sets gain per sweep in SetupSignalRoute.
            if (!AutoFEGainEnabled)
            {
                MechAttenValueInDB = feConfig.MechAttenSetting;

                // Set the FE Attenuator
                FrontEndAttenValueInDB = feConfig.FrontEndAttenSetting;

                // Set EAtten  on/off
                if (feConfig.EAtten)
                {
                    // Select the Elec Atten route
                    ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten;  

                    // The route is selected before the value is written, so the value goes to an
                    // attenuator that is already in the path.
                    ElecAttenValueInDB = feConfig.EAttenSetting;
                  
                }
                else
                {
                    // Select the Elec Atten bypass route
                    ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
                }
            }

            // Set up the IFMux route
            SetupIFMUXSignalRoute(feConfig);

            // Set up the Switched IF Filter route
            if (null != m_SwitchedIFFilter)
            {
                m_SwitchedIFFilter.Config = feConfig;
                m_SwitchedIFFilter.SetFilterSelect(feConfig.IFPathSelection);
            }

            // Setup the first stage bypass, if it exists.
            if (null != m_InputBypassSwitch)
            {
                // The flag records the request even when the switch cannot bypass; in that case
                // the switch is closed below while the flag still reads true.
                m_lowBandSwitchBypassed = feConfig.LowBandSwitchBypass;
                if (feConfig.LowBandSwitchBypass && m_InputBypassSwitch.LowBandSwitchBypass)
                {
                    // The switch is only moved and counted when its position differs, so the
                    // statistics count real switch operations.
                    if (BasicSwitch.PositionEnum.Opened != m_InputBypassSwitch.SwitchPosition)
                    {
                        m_InputBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_hardwareStatistics.IncrementInputSwitchBypassSwitch();
                    }
                }
                else
                {
                    // This call needs to happen every sweep since other call paths can cause stale data.
                    if (BasicSwitch.PositionEnum.Closed != m_InputBypassSwitch.SwitchPosition)
                    {
                        m_InputBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_hardwareStatistics.IncrementInputSwitchBypassSwitch();
                    }
                }

                // Readback is checked after every setting, including when nothing was moved.
                if (!m_InputBypassSwitch.SwitchStateValid())
                {
                    PhysicsTrace.Trace(TraceEventType.Critical,
                        "Warning InputBypassSwitch set to invalid state based on Readback");
                }
            }
            else
            {
                m_lowBandSwitchBypassed = false;
            }

            // Setup the mechanical attenuator bypass option, if it exists.
            if (null != m_MechAttenBypass)
            {
                // Unlike the input bypass, this switch is written on every call and its operations
                // are not counted in the statistics.
                m_mechAttenBypassed = feConfig.MechanicalAttenBypass;
                // If we are being told to bypass, always call the lambda (reducing the chance
                // that stale data will keep us from bypassing; but only set to closed if we aren't
                // expecting to bypass.
                // This code structure shouldn't be handicapped by the control state; the overall
                // selection logic will prevent setup to bypass open during any relevant application
                // mode condition (except if bypass has been requested; if it's not safe to bypass
                // it will indicate that during the setup sweep configuration.)
                if (feConfig.MechanicalAttenBypass && (null != m_MechAttenBypass))
                {
                    m_MechAttenBypass.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
                else if (!feConfig.MechanicalAttenBypass && (null != m_MechAttenBypass))
                {
                    m_MechAttenBypass.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                }
            }
            else
            {
                m_mechAttenBypassed = false;
            }
            if ( null != m_WBFrontEndFilterBypass )
            {
                // Routing through the 500 MHz filter closes this switch; opening it bypasses the
                // filter.
                if( feConfig.Route500MHzFilter )
                {
                    m_WBFrontEndFilterBypass.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                }
                else
                {
                    m_WBFrontEndFilterBypass.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
            }

        }

		/// <summary>
		/// Tune the front end. 
		/// </summary>
		public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
		{
            System.Diagnostics.Trace.Assert(false, "Not implememented");
		}

		/// <summary>
		/// Tune the front end. 
		/// </summary>
		public override void Tune(double centerFrequency)
		{
            System.Diagnostics.Trace.Assert(false, "Not implememented");
		}

		public virtual double GetSystemDelay(MixFreqBandRouteSelectEnum band, FESignalRoute.ElecAttenRouteSelectEnum eAtten, FESignalRoute.PreampRouteSelectEnum preamp)
		{
			if (this.m_FrontEnd == null)
			{
				return 0.0;
			}

			return this.m_FrontEnd.GetSystemDelay(band, eAtten, preamp);
		}

		public override ArrayList GetPreampEnabledBandList()
		{
			if (this.m_FrontEnd != null)
			{
				return this.m_FrontEnd.GetPreampEnabledBandList();
			}
			else
			{
				// Callers must have a front end bound; without one this throws instead of
				// returning an empty list.
				throw new Exception("Front End is NULL");
			}
		}

        protected void SetupSignalRoute(SweepSegmentInfo segment)
		{
			// If Second LO is in the object list, then the object will be
			// created. An null object does't support this function
			if (m_SecondLO != null)
			{
				// Whenever Second LO is routed in we need to remember to tell it the right frequency
				m_SecondLO.SetupSecondLOFreq(segment.VariableSecondLOFreq);
			}
			
			// The band setter also picks the second LO main output, so it runs after the second LO
			// frequency has been set.
			MixFreqBandRoute = segment.MixFreqBandRoute;
			AutoFEGainEnabled = segment.AutoFEGainEnabled;
			AutoFEGainValueInDB = segment.AutoFEGain;

			// Set up the Preamp route
            if (segment.AutoFEGainEnabled)
            {
                // Note that this clobbers whatever values had been padded into the
                // selections (which should have been 0)
                m_GainScheduler.Schedule(segment.AutoFEGain);
            }
            else
            {
                switch (segment.PreAmpModeSetting)
                {
                    case PreAmpMode.PreAmpLow:

                        this.PreampRoute = PreampRouteSelectEnum.Preamp;
                        break;

                    case PreAmpMode.PreAmpHigh:

                        this.m_FrontEnd.PreAmpLowFlag = true;
                        this.PreampRoute = PreampRouteSelectEnum.RFPreampOnly;
                        break;

                    case PreAmpMode.PreAmpBypass:

                        PreampRoute = PreampRouteSelectEnum.PreampBypass;
                        break;

                    // An unlisted preamp mode leaves the preamp route as it was.
                    default:

                        break;
                }
            }

            // switch in the LO filter, if appropriate.
            if( null != this.m_LOFilterOnFrontEnd )
            {
                m_LOFilterOnFrontEnd.SetupLOFilterRoute( segment );
            }
		}

		private void SetupIFMUXSignalRoute(FESignalRouteConfig feConfig)
		{
			// If IFMux is in the object list, then the object will be
			// created. An null object does't support this function
			if (m_IFMuxSignalRoute != null)
			{
				// Set up the route.
				m_IFMuxSignalRoute.SetupIFMuxRoute(feConfig);            
			}
		}

        /// <summary>
        ///  Elassus RF IO 1 and RF IO 2 control
        /// </summary>
        private void SetupRFIOSignalInPath( FESignalRouteConfig feConfig )
        {
            SignalInput input = feConfig.SignalInput;

            if ( null != m_RFIOControl )
            {
                // The sequenced path is taken only when a sequencing flag is set and its matching
                // array is present; it returns before sequencing would be disabled below.
                if ( (true == feConfig.SequencedInput && null != feConfig.RfioSignalInputs) || 
                     (true == feConfig.SequencedOutput && null != feConfig.RfioSignalOutputs)) 
                {
                    this.SetupRFIOSignalPaths( feConfig.SequencedInput,  feConfig.RfioSignalInputs, 
                                               feConfig.SequencedOutput, feConfig.RfioSignalOutputs);
                    return;
                }

                // If the configuration is not sequenced, disable the sequencing, set up the variable
                // output routing (if necessary) and return.

                m_RFIOControl.DisableSequencing();

                // Only RFIO inputs program the analog RF path; any other input leaves the RFIO
                // routing unchanged.
                switch ( input )
                {
                    case SignalInput.RFIO1Input:
                    case SignalInput.RFIO8Input:
                    case SignalInput.RFIO8RxInput:
                    {
                        m_RFIOControl.SetupAnaRfPathIn( feConfig.SignalInput );
                        break;
                    }
                    default:
                    {
                        break;
                    }
                }
            }
            else
            {
                // This could be a HADSConfigurationException (these are S-Series-specific modes.) 
                if ((input == SignalInput.RFIO8Input) || (input == SignalInput.RFIO8RxInput))
                {
                    HadsErrorBuilder.Instance.insertReport(ReportEnumType.ParameterOutOfRange, "SignalInput");
                }
            }
        }

        private void SetupRFIOSignalPaths( bool sequencedInput, SignalInput[] inputs, 
                                           bool sequencedOutput, CRFSourceRFIO[] outputs)
        {
            // If RFIO Control is in the object list, then the object will be
            // created. Null objects don't support this function.
            if ( null != m_RFIOControl )
            {
                m_RFIOControl.SetupRfioSequence(
                    sequencedInput, inputs, 
                    sequencedOutput, outputs);
            }
        }

        /// <summary>
        /// This function handles the configuration of the RF port for scenarios involving
        /// the use of the external switch box, to ensure that the hardware is put into
        /// the correct state (a configuration that corresponds to matching the internal
        /// HOP_STATE logic in the FPGA to the status of the external switch box connection.)
        /// Based on the signal input (RF IO 8 or RF IO 8 Rx) the appropriate route is taken
        /// based on whether the switches are sequenced.  GPIB users disable sequencing to
        /// set the output to a constant state.  When switching the "connected" port in direct
        /// mode, the non-power of two relational operator is required to translate the output
        /// state into the correct HOP_STATE value.
        /// </summary>
        /// <param name="feConfig"></param>
        private void SetupExtSwitchBoxSignalInPath( FESignalRouteConfig feConfig )
        {
            if( ( null != this.m_RFIO8Control ) && ( true == feConfig.UseExternalSwitchBox ) )
            {
                ExternalSignalInput[] extInputs = feConfig.ExternalRxInSwitch;
                Boolean[] extPreampsOn = feConfig.ExternalRxPreampOn;

                // A null array counts as length zero, so a missing input list or preamp list is
                // reported the same way as an empty one.
                int inputLen = ( null != extInputs ) ? extInputs.Length : 0;
                int preampOnLen = ( null != extPreampsOn ) ? extPreampsOn.Length : 0;

                // Both lists need at least one entry because the first entry sets the direct,
                // non-sequenced state.
                if( (inputLen < 1) || (preampOnLen < 1) )
                {
                    HadsErrorBuilder.Instance.insertReport(ReportEnumType.ParameterOutOfRange,
                        "SetupExtSwitchBoxSignalInPath" );
                    return;
                }

                // Set the switch as flipped into its connected state.
                this.m_RFIO8Control.SetupAnaRfPathIn( extInputs[0], extPreampsOn[0] );

                // For sequenced operation, we load the full list of settings into the
                // HOP RAM in the FPGA; otherwise that data is stale, which causes the
                // load to the HOP_STATE at update times to be incorrect.  (See ISU of IFD-224
                // DDR implementation identified in comment #19)
                if( true == feConfig.ExternalSwitchBoxSequenced )
                {
                    // The whole list goes into the Rx hop RAM only for sequenced operation; in
                    // direct mode the hop RAM keeps its previous contents.
                    this.m_RFIO8RxPath.LoadRxHopRam( extInputs, extPreampsOn );
                }
            }
        }
    }
}
