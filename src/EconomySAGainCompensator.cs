using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics;

using Agilent.SAPhysics.AlignData;

namespace HADS
{
	/***********************************************************
	 * Overview:	HADS gain compensator class for Economy series
	 *              instruments (now, UXA and EXA)
	 * 
	 * Cores:		Core3
	 **********************************************************/

	//*********************************/
	public class EconomySAGainCompensator : SAGainCompensatorLite
	{
		//***************/
		public EconomySAGainCompensator()
		{
            // Eleven bands for this family, so per-band arrays must be able to take every index up
            // to 10.
            NUM_FREQ_BANDS = 11;

            m_clippingHeadroomInDB = new List<double>();
		}

        public override void Bind(HardwareManager hwMgr)
        {
            // Base binding first. It gets the UW preamp and sizes the mech attenuation list that
            // this class also uses.
            base.Bind(hwMgr);

            // For ACP Hack for UXA - 21 -May -2009
            m_CurrentAifPathGainDelta = AlignDataFactory.Instance.CalFileDoubleItemFactory("AifPathGains", 10, false);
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

			// CR 6138 - for Economy, Mech Atten path regardless of selection, 
			// and Electronic Att control
			if (m_FESignalRoute.ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenApply)
			{
				// This family always goes through the mech path: Apply is forced to Bypass and the
				// elec value is set to zero, so calling this getter changes the route.
				m_FESignalRoute.ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
				if (m_FESignalRoute.ElecAttenValueInDB != 0)
				{
					// make sure we reset it to zero
					m_FESignalRoute.ElecAttenValueInDB = 0;
				}
			}

			else if (m_FESignalRoute.ElecAttenValueInDB != 0)
			{
				// make sure we reset it to zero
				m_FESignalRoute.ElecAttenValueInDB = 0;
			}
			
			// Only mech attenuation is looked up, because elec attenuation was zeroed just above.
			feGain -= GetMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);

			// now account for the mech atten in the AC path and the ref atten value - to start calc at a fixed point
			if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
			{
				// Unlike the base class, the AC-path correction is applied only when coupling is
				// AC.
				feGain += ReferenceMechAttenValueInDB - MeasuredMechAttenACPathValueInDB;
			}

			// set the gain for the current band
			band = m_FESignalRoute.MixFreqBandRoute;

			if (band == MixFreqBandRouteSelectEnum.RFBand0)
			{
				if ((m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp ||
					m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.RFPreampOnly) &&
                    (m_RFPreampGain != null))
				{
					feGain += m_RFPreampGain.CurrentValueInDB;
				}
			}
            else if (band == MixFreqBandRouteSelectEnum.UWBand1)
            {
                // UW band 1 with Preamp takes the RF preamp gain and not the UW gain, as the
                // comment below explains. RFPreampOnly adds nothing here.
                if ((m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp) &&
                    (m_RFPreampGain != null))
                {
                    //we are going through the RFPreamp Gain- but not a typo
                    //For UXA Z Band who shares the SolidStatePreSelectorBypassSw with 7 GHz 
                    //to have the RFPreampGen set to the right value, in Z band we just use the RF Preamp Gain 
                    //until such time we have a hardware architecture splitting RFPreamp can be switched from
                    //UWPreampGain. 
                    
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

		//******************************************/
		public override void ComputeAifAttenForAllSegments(SweepSegmentInfo[] segments, bool preselector, bool eAtten,
            int eAttenValue, bool lowNoisePath, bool isDualAcquisition)
		{
			// this is called before sweep or dlg execution- not every sweep segment may be touched
            if (m_AifVarAttenuator != null)
            {
                // Limits are read once and used to clamp every band's result.
                double aifMaxValue = m_AifVarAttenuator.MaxValueInDB;
                double aifMinValue = m_AifVarAttenuator.MinValueInDB;

                // Coupling is read without a null check on the front-end route, unlike the gain
                // getters.
                FESignalRoute.CouplingRouteSelectEnum coupling = m_FESignalRoute.CouplingRoute;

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

                            bool preamp = (segInfo.PreAmpModeSetting != PreAmpMode.PreAmpBypass);

                            double systemGainInDB = GetSystemGainInDBPerPath(mfbRoute, preselector,
                                preamp, eAtten, false);

                            double clippingHeadroomInDB = 0;
                            clippingHeadroomInDB = GetClippingHeadroomPerPathInDB(mfbRoute);

                            // compute the AIF Atten for this segment

                            double aifAttenValueInDB = clippingHeadroomInDB + systemGainInDB - flatnessCorectioninDB;
                            //new UXA Economy code
                            if (coupling == FESignalRoute.CouplingRouteSelectEnum.DC)
                            {
                                // DC coupling with preamp in RF band 0 forces the maximum atten
                                // whatever the gain terms are.
                                if (preamp == true && mfbRoute == MixFreqBandRouteSelectEnum.RFBand0)
                                {
                                    aifAttenValueInDB = aifMaxValue;
                                }
                            }
                            // Clamped to the attenuator range, e.g. -3 with a min of 0 gives 0.
                            if (aifAttenValueInDB < aifMinValue)
                            {
                                aifAttenValueInDB = aifMinValue;
                            }
                            else if (aifAttenValueInDB > aifMaxValue)
                            {
                                aifAttenValueInDB = aifMaxValue;
                            }

                            m_calculatedAifAttenValueInDBPerPath[(int)mfbRoute] = aifAttenValueInDB;
                        }
                        else
                        {
                            m_calculatedAifAttenValueInDBPerPath[(int)mfbRoute] = ReferenceAifAttenValueInDB;
                        }
                    }
                }
            }

        }	

         //*************************************************/
        public override double [] PreviewAifAttenForAllSegments(SweepSegmentInfo[] segments,
                         bool preselector, bool eAtten, int eAttenValue, bool lowNoisePath, Agilent.Physics.IFTypes ifType,
                         bool useRfPreselector, bool isDualAcquisition)
		{
			// A fresh 26-entry array, so band indices must stay below 26. Bands that no segment
			// reaches stay 0.
			double [] calculatedAifAttenValueInDB  = new double[26];
			
			// this is called before sweep or dlg execution- not every sweep segment may be touched
            if (m_AifVarAttenuator != null)
            {
                double aifMaxValue = m_AifVarAttenuator.MaxValueInDB;
                double aifMinValue = m_AifVarAttenuator.MinValueInDB;

                FESignalRoute.CouplingRouteSelectEnum coupling = m_FESignalRoute.CouplingRoute;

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

                        /// For now, we would only consider 
                        /// a. CalTempComp - Compensation that is supplied with the calibration instument and must be carried over
                        /// b. TemperatureTableFlatnessComp - User corrctions to the instrument flatness due to temperature 
                        double tempLossComp = segInfo.MinFlatnessLoss + segInfo.FlatnessTempComp;

                        bool preamp = (segInfo.PreAmpModeSetting != PreAmpMode.PreAmpBypass);

                        double systemGainInDB = GetSystemGainInDBPerPath(mfbRoute, preselector,
                            preamp, eAtten, false);

                        double clippingHeadroomInDB = 0;
                        clippingHeadroomInDB = GetClippingHeadroomPerPathInDB(mfbRoute);
			                
                        // compute the AIF Atten for this segment, use same equation as in ComputeAifAttenForAllSegments
                        double aifAttenValueInDB = clippingHeadroomInDB + systemGainInDB - tempLossComp ;
                        //new UXA Economy code
                        if (coupling == FESignalRoute.CouplingRouteSelectEnum.DC)
                        {
                            if (preamp == true && mfbRoute == MixFreqBandRouteSelectEnum.RFBand0)
                            {
                                aifAttenValueInDB = aifMaxValue;
                            }
                        }
                        if (aifAttenValueInDB < aifMinValue)
                        {
                            aifAttenValueInDB = aifMinValue;
                        }
                        else if (aifAttenValueInDB > aifMaxValue)
                        {
                            aifAttenValueInDB = aifMaxValue;
                        }


                        // Only the returned array is written. The stored per-band values used by
                        // SetupSweep are left as they are.
                        calculatedAifAttenValueInDB[(int)mfbRoute] = aifAttenValueInDB;
                    }                   
                }
            }
			return calculatedAifAttenValueInDB;
		}
	}
    //***********************************
}
