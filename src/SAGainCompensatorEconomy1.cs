/*
 * Computes front-end gain and per-band AIF attenuation settings for a gain compensator set up with
 * eleven frequency bands. Bind fetches the microwave preamp and electronic attenuator from the
 * hardware manager and, when a mechanical attenuator exists, prepares a measured-attenuation table
 * whose slots are one electronic-attenuator step apart. GetFEGainInDB reads the current front-end
 * signal route and sums external attenuation, measured attenuation from that table, an AC coupling
 * correction and the preamp gain that fits the band. ComputeAifAttenForAllSegments walks sweep
 * segments and, for each run of one band, derives an attenuation from clipping headroom, system
 * gain and flatness, clamped to the AIF attenuator range. Bind must run before the attenuation
 * lookup, which divides by the electronic attenuator's step.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Agilent.SAPhysics.DataTypeEnums;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    public class SAGainCompensatorEconomy1 : EconomySAGainCompensator
    {
        public SAGainCompensatorEconomy1()
        {
            NUM_FREQ_BANDS = 11;
            m_clippingHeadroomInDB = new List<double>();
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;
            m_ElecAttenuator = hwMgr.GetHardware("ElecAttenuator") as Gain;
            if (m_MechAttenuator != null)
            {
                // Slot count spans the mechanical range in electronic-attenuator steps, e.g. 0 to
                // 70 dB with a 2 dB step gives 36. This sets capacity only; Count stays zero, so
                // lookups return 0 until values are added.
                int numValues = (int)((m_MechAttenuator.MaxValueInDB - m_MechAttenuator.MinValueInDB) / m_ElecAttenuator.StepValueInDB) + 1;
                m_measuredMechAttenValueInDB = new List<double>(numValues);
            }
        }

        public override double GetFEGainInDB()
        {
            // Front end gain includes Preamp state, RF mixer band, FE state
            // Atten State, Mech Atten Value, Eatten Value and external source mode
            // THOR does not have external source mode.
            // Calculated by summing together each component of gain
            // that makes up the unique amplitude

            double feGain = 0.0;
            MixFreqBandRouteSelectEnum mixFreqBand = MixFreqBandRouteSelectEnum.RFBand0;

            // With no route yet, 0 dB is reported rather than a partial sum.
            if (m_FESignalRoute == null)
            {
                return feGain;
            }

            feGain -= ExternalAttenInDB;
            // When the electronic attenuator sits in the input attenuator path, its setting is
            // added to the mechanical one for the lookup (10 dB mech plus 6 dB elec looks up 16
            // dB); otherwise only the mechanical value is used. The cast drops any fraction.
            if (m_FESignalRoute.ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.InputAttenutator)
            {
                feGain -= GetMeasuredMechAttenValueInDB((int)(m_FESignalRoute.MechAttenValueInDB + m_FESignalRoute.ElecAttenValueInDB));
            }
            else
            {
                feGain -= GetMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);
            }

            if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
            {
                // AC coupling adds the gap between the reference mechanical attenuation and the
                // measured AC path value.
                feGain += (ReferenceMechAttenValueInDB - MeasuredMechAttenACPathValueInDB);
            }

            mixFreqBand = m_FESignalRoute.MixFreqBandRoute;
            // Band 0 adds the RF preamp gain for both the Preamp and Bypass routes, UWBand1 adds
            // it only for Preamp, and every other band adds the microwave preamp gain only for
            // Preamp; a missing gain object adds nothing.
            if (mixFreqBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                if (((m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp) ||
                    ((m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Bypass)))
                    && m_RFPreampGain != null)
                {
                    feGain += m_RFPreampGain.CurrentValueInDB;
                }
            }
            else if (mixFreqBand == MixFreqBandRouteSelectEnum.UWBand1)
            {
                if ((m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp) &&
                    (m_RFPreampGain != null))
                {
                    feGain += m_RFPreampGain.CurrentValueInDB;
                }
            }
            else 
            {
                if ((m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp) &&
                    (m_UWPreampGain != null))
                {
                    feGain += m_UWPreampGain.CurrentValueInDB;
                }
            }

            return feGain;
        }

        public override double GetMeasuredMechAttenValueInDB(int attenValue)
        {
            double retVal = 0.0;
            if (m_measuredMechAttenValueInDB != null && m_measuredMechAttenValueInDB.Count > 0)
            {
                // Integer division maps a dB value to a slot: with a 2 dB step, 16 dB and 17 dB
                // both read slot 8. The step is cast to int first, so it must be at least 1 dB,
                // and the slot must be below Count or the list throws.
                retVal = m_measuredMechAttenValueInDB[attenValue / (int)m_ElecAttenuator.StepValueInDB];
            }
            return retVal;
        }

        /// <summary>
        /// Computes AIF atten for a group of sweep segments.
        /// </summary>
        /// <param name="segments">A group of sweep segments.</param>
        /// <param name="preselector">If true, RF preselector is used.</param>
        /// <param name="eAtten">If true, electronic atten is used for this group of segments.</param>
        /// <param name="eAttenValue">The electronic atten value.</param>
        /// <param name="lowNoisePath">If true, low noise path is used.</param>
        /// <param name="isDualAcquisition">If true, dual acquisition is enabled</param>
        public override void ComputeAifAttenForAllSegments(SweepSegmentInfo[] segments, bool preselector,
                bool eAtten, int eAttenValue, bool lowNoisePath, bool isDualAcquisition)
        {
            MixFreqBandRouteSelectEnum currFreqBand = MixFreqBandRouteSelectEnum.InvalidBand;
            // Without an AIF attenuator nothing is written and the per-path array keeps its
            // earlier values.
            if (m_AifVarAttenuator != null)
            {
                double maxAifAttenValue = m_AifVarAttenuator.MaxValueInDB;
                double minAifAttenValue = m_AifVarAttenuator.MinValueInDB;
                // Coupling is read once from the current front-end route, so that route must be
                // set, and the value applies to every segment.
                FESignalRoute.CouplingRouteSelectEnum couplingRoute = m_FESignalRoute.CouplingRoute;

                for (int i = 0; i < segments.Length; i++)
                {
                    SweepSegmentInfo currSegment = segments[i];
                    bool preamp = false;
                    MixFreqBandRouteSelectEnum freqBand = currSegment.MixFreqBandRoute;

                    // Work is done only when the band differs from the previous segment's, so the
                    // first segment of each run decides the value; a band that comes back after
                    // another band is computed again and overwrites its slot.
                    if (currFreqBand != freqBand)
                    {
                        currFreqBand = freqBand;
                        if (CompensationState)
                        {
                            double totalFlatnessComp = 0.0;
                            double systemGain = 0.0, clippingHeadroom = 0.0;
                            double paaValue = 0.0;

                            // The PAA term is added whenever PAA corrections are on, even when
                            // flatness and temperature corrections are both off.
                            if (m_freqRespComp != null && m_freqRespComp.PAACorrections)
                            {
                                paaValue = currSegment.FlatnessPAAComp;
                            }
                            if (m_freqRespComp == null)
                            {
                                totalFlatnessComp = 0.0;
                            }
                            else if (m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            {
                                totalFlatnessComp = currSegment.MinFlatnessLoss + currSegment.FlatnessTempComp +
                                    paaValue;
                            }
                            else if (m_freqRespComp.FlatnessCorrections && !m_freqRespComp.TemperatureCorrections)
                            {
                                totalFlatnessComp = currSegment.MinFlatnessLoss + paaValue;
                            }
                            else if (!m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            {
                                totalFlatnessComp = currSegment.FlatnessTempComp + paaValue;
                            }
                            else
                            {
                                totalFlatnessComp = 0.0 + paaValue;  // flatness comp is off.
                            }

                            if ((PreAmpModeEnum)currSegment.PreAmpModeSetting == PreAmpModeEnum.PreAmpDisabled)
                            {
                                preamp = false;
                            }
                            else
                            {
                                preamp = true;
                            }
                            systemGain = GetSystemGainInDBPerPath(currFreqBand, preselector, preamp, eAtten, false);
                            clippingHeadroom = GetClippingHeadroomPerPathInDB(currFreqBand);
                            // Example: 10 dB headroom plus 5 dB system gain minus 2 dB flatness
                            // gives 13 dB before the clamp.
                            double computedAifAtten = clippingHeadroom + systemGain - totalFlatnessComp;
                            /*
                             * The aif atten cal constant is measured with the input before 
                             * the attenuator terminated. Therefore, there is potential to 
                             * never use the mech atten and achieve this cal constant.
                             * Therefore compensate for the mech atten here.
                             * 
                             */
                            if (couplingRoute == FESignalRoute.CouplingRouteSelectEnum.DC)
                            {
                                // DC coupling with the preamp on band 0 forces the maximum AIF
                                // attenuation, whatever was computed.
                                if (preamp == true && freqBand == MixFreqBandRouteSelectEnum.RFBand0)
                                {
                                    computedAifAtten = maxAifAttenValue;
                                }
                            }

                            // Clamp to the attenuator range: with 0 to 30 dB, 13 stays 13 and -2
                            // becomes 0.
                            if (computedAifAtten < minAifAttenValue)
                            {
                                computedAifAtten = minAifAttenValue;
                            }
                            else if (computedAifAtten > maxAifAttenValue)
                            {
                                computedAifAtten = maxAifAttenValue;
                            }

                            // Stored by the band's int value, so the array needs a slot for every
                            // band the segments use.
                            m_calculatedAifAttenValueInDBPerPath[(int)currFreqBand] = computedAifAtten;
                        }
                        else
                        {
                            // With compensation off, each band in the segments gets the reference
                            // AIF attenuation.
                            m_calculatedAifAttenValueInDBPerPath[(int)currFreqBand] = ReferenceAifAttenValueInDB;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Measured attenuation per combined mechanical-plus-electronic setting, one slot per
        /// electronic step; null when no mechanical attenuator was present at Bind.
        /// </summary>
        private List<double> m_measuredMechAttenValueInDB;
    }
}
