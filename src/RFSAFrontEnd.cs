/*
 * Models the RF-only front end. It turns the ECal, preamp and electronic-attenuator route choices
 * into one switch-control latch word. When ReadLatchValue is set, it reads the routes back by
 * masking that latch with m_clearAttenBits and comparing the result with fixed route patterns.
 * Each route setter stores its value in a shared m_ field and then calls SetFEControlLatches, so
 * the latch reflects all three stored routes together. Bind subscribes to MixerBias calfile
 * changes so an edited bias value reaches the cached DAC array and, for the active band, the DAC
 * itself.
 */
using System;

using Agilent.Physics.Logging;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	public class RFSAFrontEnd : SAFrontEnd
	{
		public RFSAFrontEnd()
		{
		}

		public override MixFreqBandRouteSelectEnum MixFreqBandRoute
		{
			get
			{
				// The getter overwrites the stored band with RFBand0 on every read, so this class
				// always reports the direct RF band whatever the setter stored; the derived
				// classes replace this getter.
				m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;

				return this.m_MixFreqBandRoute;
			}
			set
			{
				// SetMixFreqBandRoute stores the band, calls SetFEControlLatches and then
				// SetLOPowerAndMixerBias for that band.
				this.SetMixFreqBandRoute(value);
			}
		}

		public override FESignalRoute.PreampRouteSelectEnum PreampRoute
		{
			get
			{
				if (base.ReadLatchValue)
				{
					// Uses the field, not the property, for the band check. In any other band, or
					// when the latch is missing or unbound, GetHBPreampRoute decides the result.
					if (this.m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0 && base.SwitchControlAllLatch != null && base.SwitchControlAllLatch.Bound)
					{
						uint control = 0;
						uint ctrlBits = RFPreamp;
						base.SwitchControlAllLatch.Get(ref control);
						control &= this.m_clearAttenBits;
						// Only an exact match with RFPreamp (bits 8, 10 and 13, 0x2500) after
						// masking counts as Preamp; ECal, attenuator or bypass patterns all read
						// as PreampBypass.
						if (control == ctrlBits)
						{
							this.m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
						}
						else
						{
							this.m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
						}
					}
					else
					{
						this.m_PreampRoute = GetHBPreampRoute();
					}
				}

				return this.m_PreampRoute;
			}
			set
			{
				// A repeated value is skipped unless m_sync is set, which forces a rewrite even
				// when the cached value already matches.
				if (value != this.m_PreampRoute || m_sync)
				{
					this.m_PreampRoute = value;
					if (this.m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0) // RF direct band
					{
						this.SetFEControlLatches();
					}
					else
					{
						// Any enum value other than Preamp or PreampBypass updates the cached
						// field but drives no switch.
						switch (this.m_PreampRoute)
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
		}

		public override FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
		{
			get
			{
				// Read-back ignores the band; the attenuator counts as in the path only when the
				// masked latch equals RFElecAtten (bits 10 and 13, 0x2400).
				if (base.ReadLatchValue && base.SwitchControlAllLatch != null && base.SwitchControlAllLatch.Bound)
				{
                     uint control = 0;
                     uint ctrlBits = RFElecAtten;
                     base.SwitchControlAllLatch.Get(ref control);
                     control &= this.m_clearAttenBits;
                     if (control == ctrlBits)
                     {
                         this.m_ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten;
                     }
                     else
                     {
                         this.m_ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
                     }
				}

				return this.m_ElecAttenRoute;
			}
			set
			{
			 	if (value != this.m_ElecAttenRoute || m_sync)
     			{
					this.m_ElecAttenRoute = value;
					this.SetFEControlLatches();
				}
			}
		}

    	public override FESignalRoute.ECalRouteSelectEnum ECalRoute
    	{
    		get
    		{
    			if ( base.ReadLatchValue && base.SwitchControlAllLatch != null && base.SwitchControlAllLatch.Bound)
			    {
                    uint control = 0;
                    uint ctrlBits = RFECal;
                    base.SwitchControlAllLatch.Get(ref control);
                    control &= this.m_clearAttenBits;
                    // ECal is reported only on an exact match with RFECal (bits 0, 10 and 13,
                    // 0x2401); every other pattern reads as FEInput.
                    if (control == ctrlBits)
                    {
                        this.m_ECalRoute = FESignalRoute.ECalRouteSelectEnum.ECal;
                    }
                    else
                    {
                        this.m_ECalRoute = FESignalRoute.ECalRouteSelectEnum.FEInput;
                    }
			    }

			    return this.m_ECalRoute;
    		}
    		set
    		{
			    if (value != this.m_ECalRoute || m_sync)
			    {
				    this.m_ECalRoute = value;
				    this.SetFEControlLatches();
			    }
		    }
    	}


        public override void Bind(HardwareManager hdwMgr)
        {
            base.Bind(hdwMgr);

            // Watch for mixer bias calfile writes.
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("MixerBias") as BasicCalFile;
            // If the calfile is missing or is not a BasicCalFile, no handler is attached and bias
            // edits are not pushed live.
            if (calFile != null)
            {
                calFile.ItemChanged +=
                    new BasicCalFile.ItemChangedEventHandler(MixerBiasRowChanged);
            }
        }

    	/// <summary>
    	/// Picks one latch word by fixed priority: ECal, then Preamp, then ElecAtten, then bypass;
    	/// mixBand is ignored. Example: ECal with Preamp selected gives RFECal (0x2401) because
    	/// ECal is tested first, and nothing selected gives RFBypass (bits 1, 9, 10, 13, 0x2602).
    	/// </summary>
    	public override uint GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute, FESignalRoute.PreampRouteSelectEnum preampRoute, FESignalRoute.ElecAttenRouteSelectEnum elecAttenRoute, MixFreqBandRouteSelectEnum mixBand)
        {
            uint routeSetting;

            if (eCalRoute == FESignalRoute.ECalRouteSelectEnum.ECal)
            {
                routeSetting = RFECal;
            }
            else if (preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
            {
                routeSetting = RFPreamp;
            }
            else if (elecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
            {
                routeSetting = RFElecAtten;
            }
            else
            {
                routeSetting = RFBypass;
            }

            return routeSetting;
        }


		protected void SetMixFreqBandRoute(MixFreqBandRouteSelectEnum value)
		{
			m_MixFreqBandRoute = value;
			this.SetFEControlLatches();
			SetLOPowerAndMixerBias(m_MixFreqBandRoute);
		}

		protected override uint GetFERouteLatchSetting()
		{
			// Feeds the three cached routes into the public overload, always as RFBand0.
			uint routeSetting = GetFERouteLatchSetting(m_ECalRoute, m_PreampRoute, m_ElecAttenRoute, MixFreqBandRouteSelectEnum.RFBand0);
			// This is exactly the case where the priority chain picks RFElecAtten, and only then
			// is the stored attenuation value copied back to the attenuator.
			if ((m_ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal) && 
                (m_PreampRoute != FESignalRoute.PreampRouteSelectEnum.Preamp) && 
                (m_ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten) )
			{
				m_ElecAtten.CurrentValueInDB = m_ElecAttenValueInDB;
			}
			return routeSetting;
		}


        protected override bool IsElecAttenRoute(uint feRoute)
        {
            return feRoute == RFElecAtten;
        }

		/// <summary>
		/// All four words share bits 10 and 13 and differ in bits 0, 1, 8 and 9, so the getters can
		/// tell them apart by exact comparison.
		/// </summary>
		static protected uint RFPreamp = (0x1 << 8 | 0x1 << 10 | 0x1 << 13);
		static protected uint RFElecAtten = (0x1 << 10 | 0x1 << 13);
		static protected uint RFECal = (0x1 << 0 | 0x1 << 10 | 0x1 << 13);
		static protected uint RFBypass = (0x1 << 1 | 0x1 << 9 | 0x1 << 10 | 0x1 << 13);

        /// <summary>
        /// This event handler is called whenever a value in the
        /// MixerBias calfile is changed.  It programmatically changes the
        /// value in the MixerBias DAC, so that the change can take place
        /// immediately.
        /// </summary>
        /// <param name="sender">Should be an AlignData object.</param>
        /// <param name="e">Event args.</param>
        protected void MixerBiasRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Because the mixer bias calfile is in bands 1-n, we need to
            // subtract 1 to get the proper array index to update.
            int index = e.Index;
            if (index <= 0)
                return;
            index--; // subtract one
            double newValue = e.Value;

            // If this matches current value, write into hardware
            if (index < m_mixerBiasDac.Length)
            {
                // The int cast truncates, so 12.7 becomes 12; an index past the cached array is
                // dropped without error.
                m_mixerBiasDac[index] = (int)newValue;
                // The band is read through the virtual property, so a derived getter may re-read
                // the latch. The band's enum value must equal the array slot for the live DAC to
                // change.
                if ((int)MixFreqBandRoute == index && m_MixerBiasDac != null)
                {
                    m_MixerBiasDac.CurrentDacValue = m_mixerBiasDac[index];
                }
            }
        }

	}
}
