/*
 * Drives the front-end signal path, namely the electronic input attenuator, the calibrator input
 * switch, the preamp gain and the RF band latch, through four route properties. Bind fetches the
 * hardware handles and binds the band latch; each property setter then writes hardware only when
 * its handle is present and the new value differs from the cached one. Init pushes a default route
 * through those setters, so a default equal to the cached value causes no write. The sweep,
 * route-config and tune overrides take no action.
 */
using Agilent.Physics;
using Agilent.Physics.DataTypes;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
namespace HADS
{
	/// <summary>
	///  Logical Hardware for SpecAn Fec Signal Route Path
	/// </summary>
	public class LCSAFecSignalRoute : FESignalRoute
	{
        /// <summary>
        /// Band codes written to RfBandControl; the Band0 code is zero.
        /// </summary>
        private static class RfBandSelect
        {
            public const ushort LODisableBand0 = (ushort)0x0000;
            public const ushort Band1 = (ushort)0x0001;
            public const ushort Band2 = (ushort)0x0002;
            public const ushort Band3 = (ushort)0x0003;
        }

        /// <summary>
        /// Bound in Bind; MixFreqBandRoute writes to it only once it reports Bound.
        /// </summary>
        public ManagedLatch RfBandControl;

        /// <summary>
        /// Cached settings that the setters compare against to skip repeated hardware writes.
        /// </summary>
        private double m_electronicAttenuation;
        private PreampRouteSelectEnum m_preampRoute;
        private MixFreqBandRouteSelectEnum m_currentMixingBand;
        private InputRouteSelectEnum m_currentInputRoute;
        private BasicSwitch m_calibratorSwitch;
        private Gain m_preampGain;
        private LCSAFeInputGain m_inputGain;

#region Constructor
        public LCSAFecSignalRoute()
        {
        }
#endregion

#region Bind
        /// <summary>
        /// Each "as" cast yields null when the named hardware is absent or of another type; the
        /// matching setter then ignores writes instead of throwing.
        /// </summary>
        public override void Bind(HardwareManager hdwMgr)
        {
            m_calibratorSwitch = hdwMgr.GetHardware("LCFecSignalRouteCalSwitch") as BasicSwitch;
            m_preampGain = hdwMgr.GetHardware("LCFecSignalRoutePreamp") as Gain;
            m_inputGain = hdwMgr.GetHardware("LCSAFeInputAttenuation") as LCSAFeInputGain;

            RfBandControl.Bind(hdwMgr);
        }
#endregion

#region Sweep Preview
        public override void Init()
        {
            // Runs through the property setters, so each step is skipped when the cached value
            // already matches.
            ElecAttenValueInDB = 0.00;
            InputRoute = InputRouteSelectEnum.UserInput;
            PreampRoute = PreampRouteSelectEnum.PreampBypass;
            MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;

            return;
        }


        public override void PreviewFullSweep(SweepSegmentInfo[] segments)
        {
            return;
        }
#endregion

#region Pre Sweep

        public override void InitializeFullSweep(SweepSegmentInfo[] segments)
        {
            return;
        }


        public override void SetupSweep(SweepSegmentInfo UnnamedParameter1)
        {
            return;
        }

        public override void SetupFESignalRoute (FESignalRouteConfig feConfig)
        {
            return;
        }
#endregion

#region Post Sweep
        public override void SetupSweep(double startFreq, double stopFreq, double sweepTime, int nBuckets)
        {
            return;
        }
#endregion

        public override void Tune(double centerFreq)
        {
        }

        // Electrical Attenuator
        public override double ElecAttenValueInDB
        {
            get
            {
                return m_electronicAttenuation;
            }
            set
            {
                // The cache updates only together with the hardware write, so a set made before
                // Bind leaves the getter unchanged.
                if ((m_inputGain != null) && (m_electronicAttenuation != value))
                {
                    m_electronicAttenuation = value;
                    m_inputGain.Gain = value;
                }
            }
        }


        public override InputRouteSelectEnum InputRoute
        {
            get
            {
                return m_currentInputRoute;
            }
            set
            {
                if ((m_calibratorSwitch != null) && (m_currentInputRoute != value))
                {
                    m_currentInputRoute = value;

                    // Only UserInput and Cal move the switch; any other route updates the cache
                    // but leaves the switch where it was.
                    switch (value)
                    {
                        // The UserInput case input the default
                        case InputRouteSelectEnum.UserInput:
                            m_calibratorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            break;
                        case InputRouteSelectEnum.Cal:
                            m_calibratorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            break;
                        default:
                            break;
                    }
                }
            }


        }



        public override PreampRouteSelectEnum PreampRoute
        {
            get
            {
                return m_preampRoute;
            }
            set
            {
                if ((m_preampGain != null) && (m_preampRoute != value))
                {
                    // Any value other than Preamp is treated as bypass, and the cache is stored as
                    // PreampBypass in that case. Preamp drives the gain to its maximum and bypass
                    // to its minimum, with no level in between.
                    if (value == PreampRouteSelectEnum.Preamp)
                    {
                        m_preampRoute = PreampRouteSelectEnum.Preamp;
                        m_preampGain.CurrentValueInDB = m_preampGain.MaxValueInDB;
                    }
                    else
                    {
                        m_preampRoute = PreampRouteSelectEnum.PreampBypass;
                        m_preampGain.CurrentValueInDB = m_preampGain.MinValueInDB;
                    }
                }
            }
        }

        public override MixFreqBandRouteSelectEnum MixFreqBandRoute
        {
	        get
	        {
	            return m_currentMixingBand;
	        }
	        set
	        {
	            if ((RfBandControl != null) && RfBandControl.Bound && (value != m_currentMixingBand))
	            {
	                // Starts at zero and is ORed with one code, so it equals that code; for
	                // example UWBand2 gives 0x0002.
	                ushort tmpValue = 0;

	                m_currentMixingBand = value;

	                switch (value)
	                {
	                    case MixFreqBandRouteSelectEnum.RFBand0:
	                        tmpValue = (ushort)(tmpValue | RfBandSelect.LODisableBand0);
	                        break;
	                    case MixFreqBandRouteSelectEnum.UWBand1:
	                        tmpValue = (ushort)(tmpValue | RfBandSelect.Band1);
	                        break;
	                    case MixFreqBandRouteSelectEnum.UWBand2:
	                        tmpValue = (ushort)(tmpValue | RfBandSelect.Band2);
	                        break;
	                    case MixFreqBandRouteSelectEnum.UWBand3:
	                        tmpValue = (ushort)(tmpValue | RfBandSelect.Band3);
	                        break;
	                    // Unlisted bands write 0, the same as RFBand0, while the cache keeps the
	                    // unlisted value.
	                    default:
	                        break;
	                }

	                RfBandControl.Set(tmpValue);

	            }
	        }
	    }
    }

}
