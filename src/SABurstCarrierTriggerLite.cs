//This file contains the following classes:
//1. SABurstCarrierTriggerLite

using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.Physics;
using HADS;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Adds three switch latches and front-end gain readings to the burst carrier trigger. The
    /// normalized level now includes preamp gain, attenuator settings and external attenuation
    /// rather than only compensator totals.
    /// </summary>
    public class SABurstCarrierTriggerLite : SABurstCarrierTrigger
    {
        #region public data member

        /// <summary>
        /// These latches are set to 1, 1, 0 by SetBurstCarrierTriggerDac and all back to 0 by Init
        /// and ResetBurstCarrierTriggerDac.
        /// </summary>
        public ManagedLatch BCTSwitchLatch;
        public ManagedLatch BCTSelect1SwitchLatch;
        public ManagedLatch BCTSelect2SwitchLatch;

        /// <summary>
        /// Looked up by name in Bind. A missing name leaves the field null.
        /// </summary>
        protected Gain m_MechAttenuator;
        protected Gain m_ElecAttenuator;
        protected Gain m_RFPreampGain;
        protected Gain m_UWPreampGain;

        protected FESignalRoute m_FESignalRoute;
        private SAAifSignalRouteLite m_AifSignalRoute;
        #endregion

        #region constructor
        public SABurstCarrierTriggerLite()

        {
              Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                "Constructing SABurstCarrierTrigger object");
        }
        #endregion

        #region public override void Bind(HardwareManager hwMgr)

        /// <summary>
        /// Does not call base.Bind. It repeats the same three calibration-file subscriptions and
        /// DAC lookups itself, so each handler is registered once per Bind.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Register for Config() calls
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("BurstCarrierTriggerManualGainOffset") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(BurstCarrierTriggerManualGainOffsetRowChanged);
            }

            // Register for Config() calls
            calFile = AlignDataFactory.Instance.GetCalFile("BurstCarrierTriggerManualGainCurve") as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(BurstCarrierTriggerManualGainCurveRowChanged);
            }


            // Register for Config() calls
            calFile = AlignDataFactory.Instance.GetCalFile("BurstCarrierTriggerDefaults") as BasicCalFile;
            if (calFile != null)
            {

                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(BurstCarrierTriggerDefaultsRowChanged);
            }



            // The latches are bound here so that Init and the trigger methods can set them
            // afterwards.
            BCTSwitchLatch.Bind(hwMgr);
            BCTSelect1SwitchLatch.Bind(hwMgr);
            BCTSelect2SwitchLatch.Bind(hwMgr);


            m_BctGainDac = hwMgr.GetHardware("BctGainDac") as Dac8Bit;
            m_BctTriggerDac = hwMgr.GetHardware("BctTriggerDac") as Dac8Bit;
            m_AifVarAttenuator = hwMgr.GetHardware("AifVarAttenuator") as Gain;
            m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;


            // These gains and the front-end route are read by SetBurstCarrierTriggerDac to build
            // the system gain.
            m_MechAttenuator = hwMgr.GetHardware("MechAttenuator") as Gain;
            m_ElecAttenuator = hwMgr.GetHardware("ElecAttenuator") as Gain;
            m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as Gain;
            m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;

            m_FESignalRoute = hwMgr.GetHardware("FESignalRoute") as FESignalRoute;

            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRouteLite;

        }

        #endregion

        #region public override void Init()
        public override void Init()
        {

            // The three switch latches are cleared between the m_sync assignments, the same state
            // ResetBurstCarrierTriggerDac leaves.
            m_sync = true;

            BCTSwitchLatch.Set(0);
            BCTSelect1SwitchLatch.Set(0);
            BCTSelect2SwitchLatch.Set(0);

            m_sync = false;
        }

        #endregion

        #region SetBurstCarrierTriggerDac
        public override void SetBurstCarrierTriggerDac(double level)
        {
            // set BCT Switch first
            if (null != m_BctGainDac)
            {
                // The switch state is set before the gain is computed. Both steps are skipped when
                // there is no gain DAC.
                BCTSwitchLatch.Set(1);
                BCTSelect1SwitchLatch.Set(1);
                BCTSelect2SwitchLatch.Set(0);
            }

            // then set BCT gain
            if (null != m_BctGainDac)
            {

                double normalizedInputSignalLevel = 0;
                // If the compensator or attenuator is missing, the level stays 0 and the DAC gets
                // Round(Kg1).
                if ((null != m_GainCompensator) && (null != m_AifVarAttenuator))
                {
                    #region Calcaulate the system gain


                    // calculate system gain
                    double systemGainInDB;
                    // Only the default band takes the RF preamp gain. Every other band takes the
                    // UW preamp.
                    if (default(MixFreqBandRouteSelectEnum) == m_FESignalRoute.MixFreqBandRoute)
                    {

                        // The mechanical and electronic settings are summed, then truncated before
                        // the lookup. For example, 10 + 6.5 looks up 16. The result is reference
                        // minus measured attenuation plus preamp gain.
                        systemGainInDB = m_GainCompensator.ReferenceMechAttenValueInDB -
                                         m_GainCompensator.GetMeasuredMechAttenValueInDB((int)(m_MechAttenuator.CurrentValueInDB + m_ElecAttenuator.CurrentValueInDB)) +
                                         m_RFPreampGain.CurrentValueInDB;

                    }
                    else
                    {
                        systemGainInDB = m_GainCompensator.ReferenceMechAttenValueInDB -
                                         m_GainCompensator.GetMeasuredMechAttenValueInDB((int)(m_MechAttenuator.CurrentValueInDB + m_ElecAttenuator.CurrentValueInDB)) +
                                         m_UWPreampGain.CurrentValueInDB;
                    }

                    // External attenuation is taken off the system gain.
                    systemGainInDB -= m_GainCompensator.ExternalAttenInDB;

                    #endregion Calcaulate the system gain

                    #region Normalize the input signal level

                    double AifMeasuredAttenInDB = m_GainCompensator.GetMeasuredAifAttenValueInDB((int)m_AifVarAttenuator.CurrentValueInDB);

                    // The measured AIF attenuation is reduced by 7 dB before subtraction, and the
                    // backoff term is 0.
                    normalizedInputSignalLevel = level
                    +systemGainInDB
                    - m_gainCurveFactor
                    - m_GainCompensator.CurrentFlatnessLossInDB
                    - (AifMeasuredAttenInDB - 7)
                    +0;   // BCT Backoff value

                    double definedbcounter = 0.8;

                    // A fixed 0.8 dB is subtracted here, where the base class subtracts 3.
                    normalizedInputSignalLevel -= definedbcounter; // to keep the real power as a normalized power

                    #endregion Normalize the input signal level
                }
                // Quadratic curve Kg1 + Kg2·L + Kg3·L², rounded and then cast to int.
                m_BctGainDac.CurrentDacValue = (int)(System.Math.Round(m_gainCurveKg1 + m_gainCurveKg2 * normalizedInputSignalLevel + m_gainCurveKg3 * normalizedInputSignalLevel * normalizedInputSignalLevel));

            }
        }

        #endregion SetBurstCarrierTriggerDac

        #region ResetBurstCarrierTriggerDac
        public override void ResetBurstCarrierTriggerDac()
        {
            if (null != m_BctGainDac)
            {
                // The DAC goes to its minimum and the switch latches return to 0. Nothing happens
                // when there is no gain DAC.
                m_BctGainDac.CurrentDacValue = m_BctGainDac.MinDacValue;
                BCTSwitchLatch.Set(0);
                BCTSelect1SwitchLatch.Set(0);
                BCTSelect2SwitchLatch.Set(0);
            }
        }
        #endregion ResetBurstCarrierTriggerDac

    }
}
