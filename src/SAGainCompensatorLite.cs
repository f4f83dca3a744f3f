using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics;

namespace HADS
{
	/***********************************************************
	 * Overview:	HADS gain compensator class for ESA-E series
	 *              instruments (Core 1 + Core 2 = Core 3)
	 * 
	 * Cores:		Core3
	 **********************************************************/

	//*********************************/
	public class SAGainCompensatorLite : SAGainCompensator
	{
		//***************/
		public SAGainCompensatorLite()
		{
			// Seven frequency bands for this family; the band enum value is used as an index into
			// per-band arrays, so every band in use must be below this count.
			NUM_FREQ_BANDS = 7;

            // Clipping headroom starts empty here and is read per band through
            // GetClippingHeadroomPerPathInDB.
            m_clippingHeadroomInDB = new List<double>();
		}

		public override void Bind(HardwareManager hwMgr)
		{
			// The base binding must run first, because the mech attenuator checked below is one of
			// the objects it fills in.
			base.Bind(hwMgr);

			// retrieve the hardware objects from the Hardware Manager

			m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;

			// Without a mech attenuator no measured-value list is sized, and mech attenuation
			// lookups depend on what the base class does with an empty list.
			if (m_MechAttenuator != null)
			{
				// set up an array of indexed values for the measured mech atten values
				int numMeasValues = (int)((m_MechAttenuator.MaxValueInDB - m_MechAttenuator.MinValueInDB) /
					m_MechAttenuator.StepValueInDB) + 1;
				// One slot per attenuator step from min to max inclusive, e.g. 0 to 70 dB in 10 dB
				// steps gives (70-0)/10+1 = 8 entries. Only the capacity is set, so the list is
				// still empty.
				m_measuredMechAttenValueInDB = new List<double>(numMeasValues);
			}
		}

        /// <summary>
        /// Picks the system gain, its temperature, the flatness loss and the clipping headroom for
        /// the segment's route, then drives the AIF attenuator for the band.
        /// </summary>
        public override void SetupSweep(SweepSegmentInfo segment)
        {
            MixFreqBandRouteSelectEnum band = MixFreqBandRouteSelectEnum.RFBand0;
            FESignalRoute.PreampRouteSelectEnum preampRoute = FESignalRoute.PreampRouteSelectEnum.RFPreampOnly;

            // define set of information comprising relevant input settings	determining instrument gain	
            if (m_FESignalRoute != null)
            {
                preampRoute = m_FESignalRoute.PreampRoute;
                band = m_FESignalRoute.MixFreqBandRoute;
            }
            else
            {
                // With no front-end route the gain fields keep their old values, because the reset
                // below is skipped.
                return;
            }

            // Reset before choosing so that a route outside both branches can never keep the last
            // segment's gain.
            m_CurrentSystemGainInDB = 0;
            m_CurrentSystemGainTempInC = 0;
            m_CurrentSysGainAifPathGainDelta = 0;


            //for ESA-E, the only path that we care about is for Preamp on or off
            if (preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp ||
                preampRoute == FESignalRoute.PreampRouteSelectEnum.RFPreampOnly)
            {
                // Only low-band gain constants are used whatever the band, and preamp on or off is
                // the only thing that selects between them.
                m_CurrentSystemGainInDB = m_lowBandPreampSystGainInDB;
                m_CurrentSystemGainTempInC = m_tempLowBandPreampSystGainInC;
                m_CurrentSysGainAifPathGainDelta = m_LowBandPreampSysGainAifPathGainDelta;
            }
            else
            {
                m_CurrentSystemGainInDB = m_lowBandNominalSystGainInDB;
                m_CurrentSystemGainTempInC = m_tempLowBandNominalSystGainInC;
                m_CurrentSysGainAifPathGainDelta = m_LowBandNominalSysGainAifPathGainDelta;
            }

            // take Min Flatness Loss into account
            m_CurrentFlatnessLossInDB = 0;
            // Flatness and temperature terms add up, so with both on the loss is MinFlatnessLoss +
            // FlatnessTempComp.
            if (m_freqRespComp != null)
            {
                if (m_freqRespComp.FlatnessCorrections)
                {
                    m_CurrentFlatnessLossInDB += segment.MinFlatnessLoss;
                }

                if (m_freqRespComp.TemperatureCorrections)
                {
                    m_CurrentFlatnessLossInDB += segment.FlatnessTempComp; //Coverity Issue: 12235
                }
            }

            // Headroom comes from the route's band and not from the segment, so a stale front-end
            // route gives stale headroom.
            m_CurrentClippingHeadroomInDB = GetClippingHeadroomPerPathInDB(band);

            // now write AIF Var Atten setting to the array
            if (CompensationState && (m_AifVarAttenuator != null))
            {
                // Rounded up to a whole dB, e.g. 12.1 becomes 13, so the attenuator always gives
                // at least the computed attenuation. The array must have been filled by
                // ComputeAifAttenForAllSegments for this band.
                m_AifVarAttenuator.CurrentValueInDB = Math.Ceiling(m_calculatedAifAttenValueInDBPerPath[(int)band]); 
            }
        }

		//**************************************/
		public override double GetFEGainInDB()
		{
			MixFreqBandRouteSelectEnum band = MixFreqBandRouteSelectEnum.RFBand0;
			double feGain = 0.0;
			if (m_FESignalRoute == null)
			{
				return (feGain);
			}

			// first account for External Att, if present
			feGain -= ExternalAttenInDB;

			// Under Apply, mech and elec attenuation are looked up together as one combined mech
			// value, e.g. 10 + 6 looks up 16 dB.
			if (m_FESignalRoute.ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenApply)
			{
				feGain -= GetMeasuredMechAttenValueInDB((int)(m_FESignalRoute.MechAttenValueInDB +
					m_FESignalRoute.ElecAttenValueInDB));
			}
			else //either In or Out, set elecAtten to zero and account for mech atten on own
			{
				// Outside Apply, any elec value left over is cleared, so this getter also writes
				// to the route.
				if (m_FESignalRoute.ElecAttenValueInDB != 0)
				{
					// make sure we reset it to zero
					m_FESignalRoute.ElecAttenValueInDB = 0;
				}
				feGain -= GetMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);
			}

			// now account for the mech atten in the AC path and the ref atten value - to start calc at a fixed point
			feGain += ReferenceMechAttenValueInDB - MeasuredMechAttenACPathValueInDB;

			// set the gain for the current band
			band = m_FESignalRoute.MixFreqBandRoute;

			if (band == MixFreqBandRouteSelectEnum.RFBand0)
			{
				// In RF band 0 the RF preamp counts for both Preamp and RFPreampOnly. In the other
				// bands only Preamp adds the UW preamp gain.
				if ((m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp ||
					m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.RFPreampOnly) &&
					(m_RFPreampGain != null))
				{
					feGain += m_RFPreampGain.CurrentValueInDB;
				}
			}
			else if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp &&
                (m_UWPreampGain != null))
			{
				feGain += m_UWPreampGain.CurrentValueInDB;
			}

			return (feGain);
		}

		//****************************************/
		public override double GetIFGainInDB()
		{
			double ifGain = 0.0;

            if (m_AifSignalRoute == null)
            {
                return ifGain;
            }

            if (m_AifSignalRoute.StepGain == AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
            {
                ifGain += MeasuredAifStepGainValueInDB;
            }

            // With compensation off the reference atten is taken away as a fixed offset, and
            // system gain and the measured atten are left out.
            if (CompensationState == false)
            {
                //we don't want to get the GCARC gain at all.  so subtract the fixed point.
                ifGain -= ReferenceAifAttenValueInDB;
            }
            else
            {
                ifGain += CurrentSystemGainInDB;

                // account for the atten val
                ifGain -= GetMeasuredAifAttenValueInDB((int)m_AifSignalRoute.AifVarAttenInDB);
            }
            // add in dither level fraction, if any
            ifGain += CurrentDitherLevelFractionInDB;

			return ifGain;
		}

		/// <summary>
		/// Band, preselector, elec atten and low-noise flags are ignored here. Only preamp selects
		/// the gain.
		/// </summary>
		public virtual double GetSystemGainInDBPerPath(MixFreqBandRouteSelectEnum freqBand,
			bool preselector,
			bool preamp,
			bool eAtten,
			bool lowNoisePath)
		{
			double systGain = 0.0;

			//for ESA-E, the only path control that we have is for Preamp on or off
			if (preamp)
			{
				systGain = m_lowBandPreampSystGainInDB;
			}
			else
			{
				systGain = m_lowBandNominalSystGainInDB;
			}

			return systGain;
		}

		//******************************************/
		public override void ComputeAifAttenForAllSegments(SweepSegmentInfo[] segments, bool preselector, bool eAtten, 
            int eAttenValue, bool lowNoisePath, bool isDualAcquisition)
		{
			// this is called before sweep or dlg execution- not every sweep segment may be touched
            if (m_AifVarAttenuator != null)
            {
                // InvalidBand makes sure the first segment is always computed. After that, only
                // band changes between neighbouring segments are computed, so a band seen again
                // later is worked out again.
                MixFreqBandRouteSelectEnum prevBand = MixFreqBandRouteSelectEnum.InvalidBand;
                for (int i = 0; i < segments.Length; i++)
                {
                    // find out which indices are to be computed
                    SweepSegmentInfo segInfo = segments[i];
                    MixFreqBandRouteSelectEnum mfbRoute = segInfo.MixFreqBandRoute;

                    //use indexing as the huge switch statement, push everything into found indices 
                    //since values should be constant throughout a band- tremendous savings to push from outside
                    if (prevBand != mfbRoute)
                    {
                        prevBand = mfbRoute;

                        if (CompensationState == true)
                        {
                            /// For now, we would only consider 
                            /// a. CalTempComp - Compensation that is supplied with the calibration instument and must be carried over
                            /// b. TemperatureTableFlatnessComp - User corrctions to the instrument flatness due to temperature 

                            double flatnessCorectioninDB = 0.0;
                            //First Compute Flatness Compensation that comes along with the instument hence has to be carried over
                            if (m_freqRespComp == null)
                            {
                                flatnessCorectioninDB = 0.0;
                            }
                            else if ((m_freqRespComp.FlatnessCorrections == true) && (m_freqRespComp.TemperatureCorrections == true))
                            {
                                // The same sum as in SetupSweep. Each flag includes its own term
                                // on its own.
                                flatnessCorectioninDB = segInfo.MinFlatnessLoss + segInfo.FlatnessTempComp;
                            }
                            else if ((m_freqRespComp.FlatnessCorrections == true) && (m_freqRespComp.TemperatureCorrections == false))
                            {
                                flatnessCorectioninDB = segInfo.MinFlatnessLoss;
                            }
                            else if ((m_freqRespComp.FlatnessCorrections == false) && (m_freqRespComp.TemperatureCorrections == true))
                            {
                                flatnessCorectioninDB = segInfo.FlatnessTempComp;
                            }
                            else
                            {
                                flatnessCorectioninDB = 0.0;
                            }


                            // Any preamp mode other than PreAmpBypass counts as preamp on, PreAmpHigh
                            // included.
                            bool preamp = (segInfo.PreAmpModeSetting != PreAmpMode.PreAmpBypass);

                            double systemGainInDB = GetSystemGainInDBPerPath(mfbRoute, preselector,
                                preamp, eAtten, false);

                           double clippingHeadroomInDB = GetClippingHeadroomPerPathInDB(mfbRoute);

                            // account for the measured elec atten error in the RF band
                            double elecAttenDeltaInDB = 0.0;
                            if (mfbRoute == MixFreqBandRouteSelectEnum.RFBand0 && m_measuredElecAttenValueInDB != null)
                            {
                                // Error of the measured elec atten, e.g. a nominal 6 dB measured
                                // as 5.8 gives +0.2 dB. The measured list holds one entry per
                                // attenuator step.
                                elecAttenDeltaInDB = eAttenValue - m_measuredElecAttenValueInDB[eAttenValue / (int)m_ElecAttenuator.StepValueInDB];
                            }

			                // Note: 4dB added that was part of baselining but not as common to put into CALTABLE	
                            double aifAttenValueInDB = ReferenceAifAttenValueInDB - 4 +
                                clippingHeadroomInDB + systemGainInDB + elecAttenDeltaInDB - flatnessCorectioninDB ;

                            // add the system gain offset for this path
                            if (m_HashIndex.Length > 0)
                            {
                                // The key builder is reused, so it is emptied before each band's
                                // key is built.
                                m_HashIndex.Remove(0, m_HashIndex.Length);
                            }
                            m_HashIndex.Append(mfbRoute.ToString());
                            if (preamp)
                            {
                                m_HashIndex.Append("PA1");
                            }
                            aifAttenValueInDB += Convert.ToDouble(m_SystemGainOffsetHT[m_HashIndex.ToString()]);

                            // The value is kept unrounded. SetupSweep rounds it up when it is
                            // applied.
                            m_calculatedAifAttenValueInDBPerPath[(int)mfbRoute] = aifAttenValueInDB;
                        }
                        else
                        {
                            // With compensation off the band keeps the reference atten, matching
                            // GetIFGainInDB taking the reference off.
                            m_calculatedAifAttenValueInDBPerPath[(int)mfbRoute] = ReferenceAifAttenValueInDB;
                        }
                    }
                }
            }
		}
		
		//*********************************************************/
		public override double GetTemperatureOfSystemGain(
			MixFreqBandRouteSelectEnum band,
			bool preamp,
			bool eatten,
			bool preselector,
			bool preselectorAbsent,
			bool lowNoisePath)
		{
			double temperature = 0;

			// for ESA-E, the one new route condition is the Bypass Switch so this replaces
			// the Low Noise Path changes from previous instruments
			if (preamp)
			{
				temperature = m_tempLowBandPreampSystGainInC;
			}
			else
			{
				temperature = m_tempLowBandNominalSystGainInC;
			}

			return temperature;
		}

		//**************************************/
		public override int LimitEAtten(int eAtten)
		{
            // Clamps to the attenuator range, e.g. 40 with a max of 24 gives 24. Without an elec
            // attenuator the result is always 0.
            if (m_ElecAttenuator != null)
            {
                if (eAtten < m_ElecAttenuator.MinValueInDB)
                {
                    eAtten = (int)m_ElecAttenuator.MinValueInDB;
                }
                else if (eAtten > m_ElecAttenuator.MaxValueInDB)
                {
                    eAtten = (int)m_ElecAttenuator.MaxValueInDB;
                }

                return eAtten;
            }
            else
            {
                return 0;
            }
		}
	}
    //***********************************
}
