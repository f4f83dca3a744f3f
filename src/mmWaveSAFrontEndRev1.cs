/*
 * Adds the UWBand5 and UWBand6 latch words and an mmWaveInputSwitch to the microwave front end. It
 * decodes and encodes these two bands itself and defers every other band to the microwave class.
 * The input switch is set to RF in RFBand0, and to its preamp or thru position in high bands
 * according to the stored preamp route. Bind skips the inherited binding chain, subscribing only
 * to mmWaveMixerBias edits and looking up the switch.
 */
using System;

using Agilent.Physics.Logging;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	public class mmWaveSAFrontEndRev1 : uWaveSAFrontEnd
	{
        /// <summary>
        /// Band5 is 0x7A00. Band6 keeps only bits 9, 11 and 12 (0x1A00), a pattern none of the
        /// inherited band or route words use, so both decode unambiguously.
        /// </summary>
        static protected uint Band5 = (0x1 << 9 | 0x1 << 11 | 0x1 << 12 | 0x1 << 13 | 0x1 << 14);
        static protected uint Band6 = (0x1 << 9 | 0x1 << 11 | 0x1 << 12);

        /// <summary>
        /// Null when no mmWaveInputSwitch is found; each use in this class checks before touching
        /// it.
        /// </summary>
        protected mmWaveInputSwitch m_mmWaveInputSwitch;

		public mmWaveSAFrontEndRev1() : base()
		{
		}
         public override MixFreqBandRouteSelectEnum MixFreqBandRoute
        {

            get
            {
                // A masked latch matching neither Band5 nor Band6 goes to the microwave getter,
                // which reads the latch again.
                if (base.ReadLatchValue && base.SwitchControlAllLatch != null && base.SwitchControlAllLatch.Bound)
                {
                    uint control = 0;
                    SwitchControlAllLatch.Get(ref control);
                    control &= this.m_clearAttenBits;
                    if (control == Band5)
                        m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand5;
                    else if (control == Band6)
                        m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand6;
                    else
                        m_MixFreqBandRoute = base.MixFreqBandRoute;
                }

                return m_MixFreqBandRoute;
            }
            set
            {
                // Skips the microwave setter, so m_RFSwitch is not driven on a band change.
                this.SetMixFreqBandRoute(value);

				// Only RFBand0 sets the RF position; high bands get preamp or thru from the stored
				// preamp route below.
				if (m_mmWaveInputSwitch != null && m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
				{
					m_mmWaveInputSwitch.SwitchPosition = mmWaveInputSwitch.HiLowBandSwitchEnum.RF;
				}
                if (m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0) // highband
                {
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
			// The inherited Bind chain is bypassed, so only the mmWaveMixerBias subscription and
			// the input-switch lookup happen here.
			SABaseBind(hdwMgr);

			// Watch for mixer bias calfile writes.
			BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("mmWaveMixerBias") as BasicCalFile;
			if (calFile != null)
			{
                calFile.ItemChanged +=
					new BasicCalFile.ItemChangedEventHandler(mmWaveMixerBiasRowChanged);
			} 
			m_mmWaveInputSwitch = hdwMgr.GetHardware("mmWaveInputSwitch") as mmWaveInputSwitch;
		}


        public override uint GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute, FESignalRoute.PreampRouteSelectEnum preampRoute, FESignalRoute.ElecAttenRouteSelectEnum eAttenRoute, MixFreqBandRouteSelectEnum mixBand)
        {
            uint routeSetting;

            // Band5 and Band6 ignore the route arguments, since the high-band preamp is carried by
            // the input switch, not the latch word.
            switch (mixBand)
            {
                case MixFreqBandRouteSelectEnum.UWBand5:
                    routeSetting = Band5;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand6:
                    routeSetting = Band6;
                    break;
                default:
                    routeSetting = base.GetFERouteLatchSetting(eCalRoute, preampRoute, eAttenRoute, mixBand);
                    break;
            }
            return routeSetting;
        }
		protected override void SetHBPreampSwitch(bool arg)
		{

			if (m_mmWaveInputSwitch != null)
			{
				if (arg)
				{
					m_mmWaveInputSwitch.SwitchPosition = mmWaveInputSwitch.HiLowBandSwitchEnum.mmWavePreamp;
				}
				else
				{
					m_mmWaveInputSwitch.SwitchPosition = mmWaveInputSwitch.HiLowBandSwitchEnum.mmWaveThru;
				}
			}
		}

		protected override FESignalRoute.PreampRouteSelectEnum GetHBPreampRoute()
		{
			// Bypass is the default both for a missing switch and for every position other than
			// mmWavePreamp.
			FESignalRoute.PreampRouteSelectEnum routeSelect = FESignalRoute.PreampRouteSelectEnum.PreampBypass;

			if (m_mmWaveInputSwitch != null)
			{
				if (m_mmWaveInputSwitch.SwitchPosition == mmWaveInputSwitch.HiLowBandSwitchEnum.mmWavePreamp)
				{
					routeSelect = FESignalRoute.PreampRouteSelectEnum.Preamp;
				}
				else
				{
					routeSelect = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
				}
			}

			return routeSelect;
		}

    	protected override uint GetFERouteLatchSetting()
    	{
            uint routeSetting;

            // Reads the stored band, so it encodes the last setting even when ReadLatchValue is
            // on.
            switch (m_MixFreqBandRoute)
            {
                case MixFreqBandRouteSelectEnum.UWBand5:
                    routeSetting = Band5;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand6:
                    routeSetting = Band6;
                    break;
                default:
                    routeSetting = base.GetFERouteLatchSetting();   // call RF version
                    break;
            }
            return routeSetting;
        }
    	/// <summary>
		/// This event handler is called whenever a value in the
		/// mmWaveMixerBias calfile is changed.  It programmatically changes the
		/// value in the mmWaveMixerBias DAC, so that the change can take place
		/// immediately.
		/// </summary>
		/// <param name="sender">Should be an AlignData object.</param>
		/// <param name="e">Event args.</param>
		protected void mmWaveMixerBiasRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Because the mixer bias calfile is in bands 1-n, we need to
			// subtract 1 to get the proper array index to update.
			int index = e.Index;
			// Index 0 or below is ignored. Index 2 updates slot 1, and the DAC is written only
			// when the current band's enum value is 1.
			if (index <= 0)
				return;
			index--; // subtract one
			double newValue = e.Value;
			
			// If this matches current value, write into hardware
			if (index < m_mixerBiasDac.Length)
			{
				// The int cast drops any fraction, and an index beyond the array is ignored.
				m_mixerBiasDac[index] = (int)newValue;
				if ((int)MixFreqBandRoute == index && m_MixerBiasDac != null)
				{
					m_MixerBiasDac.CurrentDacValue = m_mixerBiasDac[index];
				}
			}
		}

	}
}
