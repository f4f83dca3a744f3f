/*
 * Extends the microwave front end with the UWBand5 and UWBand6 latch words and an
 * mmWaveInputSwitch that carries the high-band preamp choice. These two bands are decoded and
 * encoded here; every other band defers to the microwave class. Bind skips the inherited binding
 * chain. It subscribes to the mmWaveMixerBias calfile and looks up the input switch, which the
 * band setter and the preamp helpers then drive. WriteCalFile and ReadCalFile route calfile
 * numbers to the matching data routines.
 */
using System.Diagnostics;

using Agilent.Physics.Logging;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	public class mmWaveSAFrontEnd : uWaveSAFrontEnd
	{
        /// <summary>
        /// Band5 is bits 9 and 11-14 (0x7A00), and Band6 is bits 9 and 11-13 (0x3A00). Band6 uses
        /// the same bits as the inherited Band4, and because these two are tested first, such a
        /// latch reads back as UWBand6.
        /// </summary>
        static protected uint Band5 = (0x1 << 9 | 0x1 << 11 | 0x1 << 12 | 0x1 << 13 | 0x1 << 14);
        static protected uint Band6 = (0x1 << 9 | 0x1 << 11 | 0x1 << 12 | 0x1 << 13);

        /// <summary>
        /// Null when the hardware manager has no mmWaveInputSwitch; each use in this class checks
        /// for null and then does nothing.
        /// </summary>
        protected mmWaveInputSwitch m_mmWaveInputSwitch;

		public mmWaveSAFrontEnd() : base()
		{
		}
		public override void Bind(HardwareManager hdwMgr)
		{
			// SABaseBind is called instead of base.Bind, so the inherited MixerBias subscription
			// and RFSwitch lookup do not run here.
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
        public override MixFreqBandRouteSelectEnum MixFreqBandRoute
        {

            get
            {
                // If ReadLatchValue is off or the latch is unavailable, the cached band is
                // returned.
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
                // Calls SetMixFreqBandRoute directly rather than the microwave setter, so this
                // setter never moves m_RFSwitch.
                this.SetMixFreqBandRoute(value);

				// In RFBand0 the input switch goes to its RF position. In a high band, the stored
				// preamp route below sets it to preamp or thru instead.
				if (m_mmWaveInputSwitch != null && m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
				{
					m_mmWaveInputSwitch.SwitchPosition = mmWaveInputSwitch.HiLowBandSwitchEnum.RF;
				}
                if (m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0) // highband
                {
                    // A band change leaves m_PreampRoute as it was, so the earlier preamp choice
                    // carries into the new high band.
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


		public override void WriteCalFile(int fileN, BasicCalFile file)
		{
			// An unsupported file number only produces an informational trace; nothing is thrown
			// and the file is untouched.
			switch (fileN)
			{
				case (int)CalFileUsage.MixerBias: 
					WriteMixerBiasData(file); 
					break;
				case (int)CalFileUsage.LOPower: 
					WriteLOPowerData(file); 
					break;
				case (int)CalFileUsage.LOFreqDefaults: 
					WriteLOFreqDefaults(file); 
					break;
				case (int)CalFileUsage.FEGainMultiplier: 
					// Fault-detective data uses SafeFaultDetLatch for both writing and reading.
					WriteFaultDetectiveData(file, SafeFaultDetLatch); 
					break;
				default: 
					PhysicsTrace.Trace(TraceEventType.Information, 
						string.Format("SAFrontEnd::WriteCalFile: File number {0} not supported", fileN));
					break;               
			}
        
		}

        public override void ReadCalFile(int fileN, BasicCalFile file)
		{            
			switch (fileN)
			{
				case (int)CalFileUsage.MixerBias: 
					ReadMixerBiasData(file); 
					break;
				case (int)CalFileUsage.LOPower: 
					ReadLOPowerData(file); 
					break;
				case (int)CalFileUsage.LOFreqDefaults: 
					ReadLOFreqDefaults(file); 
					break;
				case (int)CalFileUsage.FEGainMultiplier: 
					ReadFaultDetectiveData(file, SafeFaultDetLatch); 
					break;
				default: 
					PhysicsTrace.Trace(TraceEventType.Information, 
						string.Format("SAFrontEnd::ReadCalFile: File number {0} not supported", fileN));
					break;           
			}
        
		}

        public override uint GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute, FESignalRoute.PreampRouteSelectEnum preampRoute, FESignalRoute.ElecAttenRouteSelectEnum eAttenRoute, MixFreqBandRouteSelectEnum mixBand)
        {
            uint routeSetting;

            // UWBand5 and UWBand6 ignore the ECal, preamp and attenuator arguments; other bands
            // use the inherited encoding.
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

			// Without the input switch the call has no effect, so a high-band preamp request goes
			// nowhere.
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
			// A missing switch reads as bypass, as does any position other than mmWavePreamp,
			// including RF.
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

            // Uses the stored band, not the property, so it encodes the last setting without
            // reading the latch.
            switch (m_MixFreqBandRoute)
            {
                case MixFreqBandRouteSelectEnum.UWBand5:
                    routeSetting = Band5;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand6:
                    routeSetting = Band6;
                    break;
                default:
                    // This is the microwave version, which in turn falls back to the RF route
                    // priority for RFBand0.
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
			// Index 6, for example, updates slot 5, and reaches the DAC only when the band's
			// integer value is 5.
			if (index <= 0)
				return;
			index--; // subtract one
			double newValue = e.Value;
			
			// If this matches current value, write into hardware
			if (index < m_mixerBiasDac.Length)
			{
				m_mixerBiasDac[index] = (int)newValue;
				if ((int)MixFreqBandRoute == index && m_MixerBiasDac != null)
				{
					m_MixerBiasDac.CurrentDacValue = m_mixerBiasDac[index];
				}
			}
		}

	}
}
