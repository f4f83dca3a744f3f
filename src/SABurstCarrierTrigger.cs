//This file contains the following class:
//1. SABurstCarrierTrigger

using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.Physics;
using HADS;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// Drives the burst carrier trigger gain DAC from a signal level, using gain compensator
    /// readings and a quadratic curve whose coefficients arrive through calibration-file change
    /// events.
    /// </summary>
    public class SABurstCarrierTrigger : LogicalMeasHW
    {

        #region public data member
        public Dac8Bit m_BctGainDac;
        public Dac8Bit m_BctTriggerDac;
        public Gain m_AifVarAttenuator;
        public GainCompensator m_GainCompensator;
        /// <summary>
        /// The curve terms start at 0, so until calibration rows arrive the gain DAC is written as
        /// 0.
        /// </summary>
        public double m_gainCurveKg1 = 0;
        public double m_gainCurveKg2 = 0;
        public double m_gainCurveKg3 = 0;
        public double m_gainCurveFactor = 0;
        #endregion


        #region constructor

        #region public SABurstCarrierTrigger()
        public SABurstCarrierTrigger()
        {
              PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                "Constructing SABurstCarrierTrigger object");

        }

        #endregion

        #endregion

        #region public method

        #region public override void Bind(HardwareManager hwMgr)

        /// <summary>
        /// Each handler is registered only if its calibration file exists. Handlers fire on later
        /// item changes, not during Bind.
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


            // The `as` lookups leave a field null when the name is missing or names another type.
            // SetBurstCarrierTriggerDac checks these fields for null.
            m_BctGainDac = hwMgr.GetHardware("BctGainDac") as Dac8Bit;
            m_BctTriggerDac = hwMgr.GetHardware("BctTriggerDac") as Dac8Bit;
            m_AifVarAttenuator = hwMgr.GetHardware("AifVarAttenuator") as Gain;
            m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;

        }
        #endregion

        #region public override void Init()

        public override void Init()
        {
            // Only toggles m_sync. Derived Init methods place their latch writes between these
            // same two assignments.
            m_sync = true;

            m_sync = false;
       }

        #endregion

        #region public virtual void SetBurstCarrierTriggerDac(double level)

        public virtual void SetBurstCarrierTriggerDac(double level)
        {
            // Without a gain DAC nothing is written.
            if (null != m_BctGainDac)
            {

                // If the compensator or attenuator is missing, the level stays 0 and the DAC
                // receives Round(Kg1).
                double normalizedInputSignalLevel = 0;
                if ((null != m_GainCompensator) && (null != m_AifVarAttenuator))
                {
                    double systemGainInDB = m_GainCompensator.CurrentSystemGainInDB;
                    double FEGainInDB = m_GainCompensator.GetFEGainInDB();
                    FEGainInDB += m_GainCompensator.GetNominalInputPortGainInDB();
                    // The attenuator reading is truncated to an int before the measured lookup;
                    // for example, 10.7 dB looks up 10.
                    double AifMeasuredAttenInDB = m_GainCompensator.GetMeasuredAifAttenValueInDB((int)m_AifVarAttenuator.CurrentValueInDB);

                    // Input level plus front-end and system gain, minus the manual gain offset,
                    // flatness loss and measured attenuation, plus the reference attenuation.
                    normalizedInputSignalLevel =
                        level +
                        FEGainInDB +
                        systemGainInDB -
                        m_gainCurveFactor -
                        m_GainCompensator.CurrentFlatnessLossInDB - AifMeasuredAttenInDB
                        + m_GainCompensator.ReferenceAifAttenValueInDB;   // BCT Backoff value

                    normalizedInputSignalLevel -= 3; // to keep the real power as a normalized power


                }

                // Quadratic curve Kg1 + Kg2·L + Kg3·L². For example, Kg1=100, Kg2=2, Kg3=0.01 and
                // L=-20 give 100 - 40 + 4 = 64.
                m_BctGainDac.CurrentDacValue = (int)(System.Math.Round(m_gainCurveKg1 + m_gainCurveKg2 * normalizedInputSignalLevel + m_gainCurveKg3 * normalizedInputSignalLevel * normalizedInputSignalLevel));
            }
        }

        #endregion

        #region public virtual void ResetBurstCarrierTriggerDac()

        public virtual void ResetBurstCarrierTriggerDac()
        {
            if (null != m_BctGainDac)
            {
                // Resetting writes the DAC's own minimum, not 0.
                m_BctGainDac.CurrentDacValue = m_BctGainDac.MinDacValue;
            }
        }
        #endregion
        #endregion

        #region "event handlers"
        public void BurstCarrierTriggerManualGainOffsetRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int iRow = e.Index;

            // Only row 4 of the offset file is used. It sets the factor subtracted from the
            // normalized level.
            if (4 != iRow)
            {
                return;

            }

            m_gainCurveFactor = e.Value;
        }
        public void BurstCarrierTriggerManualGainCurveRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int iRow = e.Index;

            if (0 >= iRow)
            {
                return;

            }

            double value = e.Value;


            // Rows 1 to 3 set Kg1 to Kg3. Row 0, negative rows and rows above 3 are ignored.
            switch (iRow)
            {
                case 1:
                    m_gainCurveKg1 = value;
                    break;
                case 2:
                    m_gainCurveKg2 = value;
                    break;
                case 3:
                    m_gainCurveKg3 = value;
                    break;
                default:
                    return;
            }

        }

        public void BurstCarrierTriggerDefaultsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int iRow = e.Index;

            // Only row 1 is used. It is written to the trigger DAC right away, truncated to an
            // int.
            if (1 != iRow)
            {
                return;
            }

            // update the BCTriggerDac after a powecyle.
            if (null != m_BctTriggerDac)
            {
                m_BctTriggerDac.CurrentDacValue = (int)e.Value;
            }
        }
        #endregion
    }
}
