/*
 * Adds four microwave bands and two external-mixer LO routes to the RF front end, each encoded as
 * a fixed switch-control latch word. In RFBand0, encoding and decoding fall back to the RF class's
 * ECal, preamp and attenuator logic; other bands use their band word alone. The band setter runs
 * the RF setter first, then opens or closes the RF switch and reapplies the stored preamp route to
 * the high-band preamp switch.
 */
using Agilent.Physics.Logging;
using Agilent.SAPhysics;

namespace HADS
{
	public class uWaveSAFrontEnd : RFSAFrontEnd
    {
        /// <summary>
        /// Band1 is 0x200, Band2 0xA00, Band3 0x3200, Band4 0x3A00, ExtMixLoX1 0x1201 and
        /// ExtMixLoX2 0x1A01. All set bit 9 and are compared exactly with the masked latch.
        /// </summary>
        static protected uint Band1 = (0x1 << 9);
        static protected uint Band2 = (0x1 << 9 | 0x1 << 11);
        static protected uint Band3 = (0x1 << 9 | 0x1 << 12 | 0x1 << 13);
        static protected uint Band4 = (0x1 << 9 | 0x1 << 11 | 0x1 << 12 | 0x1 << 13);
        static protected uint ExtMixLoX1 = (0x1 << 0 | 0x1 << 9 | 0x1 << 12);
        static protected uint ExtMixLoX2 = (0x1 << 0 | 0x1 << 9 | 0x1 << 11 | 0x1 << 12);

        /// <summary>
        /// Null when the hardware manager has no matching RFSwitch, in which case the band setter
        /// leaves it alone.
        /// </summary>
        protected BasicSwitch m_RFSwitch;       // from RF input to converter

        public uWaveSAFrontEnd()
		{
		}

        public override MixFreqBandRouteSelectEnum MixFreqBandRoute
        {

            get
            {
                // Without a readable latch the cached band is returned.
                if (base.ReadLatchValue && base.SwitchControlAllLatch != null && base.SwitchControlAllLatch.Bound)
                {
                    uint control = 0;
                    SwitchControlAllLatch.Get(ref control);
                    control &= this.m_clearAttenBits;
                    // A masked value matching none of the six words, including every RF route
                    // word, is taken as RFBand0.
                    if (control == Band1)
                        m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand1;
                    else if (control == Band2)
                        m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand2;
                    else if (control == Band3)
                        m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand3;
                    else if (control == Band4)
                        m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand4;
                    else if (control == ExtMixLoX1)
                        m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.ExMxBandX1;
                    else if (control == ExtMixLoX2)
                        m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.ExMxBandX2;
                    else
                        m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
                }

                return m_MixFreqBandRoute;
            }
            set
            {
                // The RF setter stores the band and calls SetFEControlLatches and
                // SetLOPowerAndMixerBias before the switches below move.
                base.MixFreqBandRoute = value;

                if (m_RFSwitch != null)
                {
                    // Closed for every microwave or external-mixer band, opened only for RFBand0.
                    if (m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
                        m_RFSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    else
                        m_RFSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }

                if (m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0) // highband
                {
                    // Reapplies the cached preamp choice, because a band change does not pass
                    // through the PreampRoute setter.
                    switch (m_PreampRoute)
                    {
                        case FESignalRoute.PreampRouteSelectEnum.Preamp:
                            SetHBPreampSwitch(true);
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
                            SetHBPreampSwitch(false);
                            break;
                    }
                }
            }
        }

    	public override void Bind(HardwareManager hdwMgr)
    	{
    		base.Bind(hdwMgr);
            // Looked up after the base binding; a missing or differently typed device leaves the
            // field null.
            m_RFSwitch = hdwMgr.GetHardware("RFSwitch") as BasicSwitch;
		}

        public override uint GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute, FESignalRoute.PreampRouteSelectEnum preampRoute, FESignalRoute.ElecAttenRouteSelectEnum eAttenRoute, MixFreqBandRouteSelectEnum mixBand)
        {
            // Starts at 0, so a band not listed below, such as UWBand5, yields a zero latch word.
            uint routeSetting = 0;

            // Only RFBand0 uses the route arguments; the microwave and external-mixer bands ignore
            // them.
            if (mixBand == MixFreqBandRouteSelectEnum.RFBand0)
                routeSetting = base.GetFERouteLatchSetting(eCalRoute, preampRoute, eAttenRoute, mixBand); // call RF version
            else
            {
                switch (mixBand)
                {
                    case MixFreqBandRouteSelectEnum.UWBand1:
                        routeSetting = Band1;
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand2:
                        routeSetting = Band2;
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand3:
                        routeSetting = Band3;
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand4:
                        routeSetting = Band4;
                        break;
                    case MixFreqBandRouteSelectEnum.ExMxBandX1:
                        routeSetting = ExtMixLoX1;
                        break;
                    case MixFreqBandRouteSelectEnum.ExMxBandX2:
                        routeSetting = ExtMixLoX2;
                        break;
                }

            }
            return routeSetting;
        }

        protected override uint GetFERouteLatchSetting()
        {
            uint routeSetting = 0;

            // For RFBand0 the RF version also restores the attenuator value when the attenuator
            // route is chosen.
            if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
                routeSetting = base.GetFERouteLatchSetting();   // call RF version
            else
            {
                switch (m_MixFreqBandRoute)
                {
                    case MixFreqBandRouteSelectEnum.UWBand1:
                        routeSetting = Band1;
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand2:
                        routeSetting = Band2;
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand3:
                        routeSetting = Band3;
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand4:
                        routeSetting = Band4;
                        break;
                    case MixFreqBandRouteSelectEnum.ExMxBandX1:
                        routeSetting = ExtMixLoX1;
                        break;
                    case MixFreqBandRouteSelectEnum.ExMxBandX2:
                        routeSetting = ExtMixLoX2;
                        break;
                }
            }
            return routeSetting;
        }
	}
}
