//This file contains the following classes:
//1. SABurstCarrierTriggerEconUW

using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.Physics;
using HADS;

namespace HADS
{
    /// <summary>
    /// Adds a step-gain latch and an input-offset correction to the lite burst carrier trigger.
    /// System gain picks the RF preamp for the default or UWBand1 band and counts only the
    /// mechanical attenuator.
    /// </summary>
    public class SABurstCarrierTriggerEconUW : SABurstCarrierTriggerLite

    {
        #region public data member
        /// <summary>
        /// Bound after the base latches. The shown code only ever sets this latch to 0.
        /// </summary>
        public ManagedLatch BCTStepGain;
        /// <summary>
        /// Subtracted from the normalized level as a final correction. It starts at 0, which leaves
        /// the level unchanged.
        /// </summary>
        public double m_GainOffsetErr=0;
        #endregion

        #region constructor
        public SABurstCarrierTriggerEconUW()

        {
              Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                "Constructing SABurstCarrierTrigger object");
        }

        #endregion

        #region override method

        #region override void Bind(HardwareManager hwMgr)
        public override void Bind(HardwareManager hwMgr)
        {
            // base.Bind registers the calibration handlers, binds the three switch latches and
            // looks up the hardware. BCTStepGain must already be assigned, because it is bound
            // right after.
            base.Bind(hwMgr);
            BCTStepGain.Bind(hwMgr);
        }
        #endregion
        #region override void Init()

        /// <summary>
        /// Does not call base.Init. It repeats the base latch zeroing and also clears the step
        /// gain, all between the m_sync assignments.
        /// </summary>
        public override void Init()
        {
            m_sync = true;

            BCTSwitchLatch.Set(0);
            BCTSelect1SwitchLatch.Set(0);
            BCTSelect2SwitchLatch.Set(0);

            BCTStepGain.Set(0);

            m_sync = false;
        }

        #endregion
            
        #region SetBurstCarrierTriggerDac
        public override void SetBurstCarrierTriggerDac(double level)
        {
            double normalizedInputSignalLevel = 0;

            // set BCT Switch first
            if (null != m_BctGainDac)
            {
                // The switch latches are set to 1, 1, 0 before the gain is computed. This still
                // happens when the compensator or attenuator is missing.
                BCTSwitchLatch.Set(1);
                BCTSelect1SwitchLatch.Set(1);
                BCTSelect2SwitchLatch.Set(0);

                // then set BCT gain
                if ((null != m_GainCompensator) && (null != m_AifVarAttenuator))
                {
                    #region Calcaulate the system gain

                    // calculate system gain
                    double systemGainInDB;
                    // The default band and UWBand1 both take the RF preamp gain. Any other band
                    // takes the UW preamp.
                    if ((default(MixFreqBandRouteSelectEnum) == m_FESignalRoute.MixFreqBandRoute) ||
                        (MixFreqBandRouteSelectEnum.UWBand1 == m_FESignalRoute.MixFreqBandRoute))
                    {
                        systemGainInDB = m_RFPreampGain.CurrentValueInDB;
                    }
                    else
                    {
                        systemGainInDB = m_UWPreampGain.CurrentValueInDB;
                    }

                    // Only the mechanical attenuator is counted, truncated to an int, unlike the
                    // lite version, which adds the electronic attenuator.
                    systemGainInDB +=  m_GainCompensator.ReferenceMechAttenValueInDB -
                                       m_GainCompensator.GetMeasuredMechAttenValueInDB((int)m_MechAttenuator.CurrentValueInDB);

                    systemGainInDB -= m_GainCompensator.ExternalAttenInDB;

                    #endregion Calcaulate the system gain

                    #region Normalize the input signal level

                    double AifMeasuredAttenInDB = m_GainCompensator.GetMeasuredAifAttenValueInDB((int)m_AifVarAttenuator.CurrentValueInDB);

                    // The measured attenuation is reduced by 7 dB before subtraction, and the
                    // backoff term is 0.
                    normalizedInputSignalLevel = level
                    + systemGainInDB
                    - m_gainCurveFactor
                    - m_GainCompensator.CurrentFlatnessLossInDB
                    - (AifMeasuredAttenInDB - 7) //ECON, There is no UW Preselector.
                    + 0;   // BCT Backoff value
                    double definedbcounter = 0.8;

                    // A fixed 0.8 dB is subtracted, where the base class subtracts 3.
                    normalizedInputSignalLevel -= definedbcounter; // to keep the real power as a normalized power


                    normalizedInputSignalLevel -= m_GainOffsetErr; // to offset the input power error

                    #endregion Normalize the input signal level
                }

                // Same quadratic curve as the base. With a missing compensator or attenuator the
                // level is 0, so the DAC gets Round(Kg1).
                m_BctGainDac.CurrentDacValue = (int)(System.Math.Round(m_gainCurveKg1 + m_gainCurveKg2 * normalizedInputSignalLevel + m_gainCurveKg3 * normalizedInputSignalLevel * normalizedInputSignalLevel));

            }
        }

        #endregion SetBurstCarrierTriggerDac

        #region ResetBurstCarrierTriggerDac
        public override void ResetBurstCarrierTriggerDac()
        {
            if (null != m_BctGainDac)
            {
                // The DAC goes to its minimum and all three switch latches return to 0, the state
                // Init sets.
                m_BctGainDac.CurrentDacValue = m_BctGainDac.MinDacValue;
                BCTSwitchLatch.Set(0);
                BCTSelect1SwitchLatch.Set(0);
                BCTSelect2SwitchLatch.Set(0);            
            }

            
        }
        #endregion ResetBurstCarrierTriggerDac

        #endregion override mthod
    }
}
