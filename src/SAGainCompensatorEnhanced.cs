/*
 * Extends the IF gain sum with ADC dither corrections whose levels come from a calibration file.
 * Bind subscribes to the DitherLevel file's change events, and each changed row 2 or 3 is
 * converted from a full-scale fraction to dB and cached. GetIFGainInDB then sums step gain, the
 * reference or compensated AIF attenuation term, and the cached dither value for the route's
 * dither mode.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.DataTypeEnums;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class SAGainCompensatorEnhanced : SAGainCompensator
    {

        #region Methods

        public SAGainCompensatorEnhanced()
        {
        }

        public virtual double DitherLevelFullScaleFractionInDB
        {
            get { return m_DitherLevelFullScaleFractionInDB; }
        }

        public virtual double DitherLevelHighFullScaleFractionInDB
        {
            get { return m_DitherLevelHighFullScaleFractionInDB; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            BasicCalFile ditherLevelCalFile = AlignDataFactory.Instance.GetCalFile("DitherLevel") as BasicCalFile;
            if (ditherLevelCalFile != null)
            {
                // Without this cal file both dither levels stay at 0 dB.
                ditherLevelCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DitherLevelRowChanged);
            }
        }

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
            // Compensation off subtracts the fixed reference attenuation; on, it adds the current
            // system gain and subtracts the measured attenuation at the route's AIF setting,
            // truncated to whole dB.
            if (!CompensationState)
            {
                ifGain -= ReferenceAifAttenValueInDB;
            }
            else
            {
                ifGain += CurrentSystemGainInDB;
                ifGain -= GetMeasuredAifAttenValueInDB((int)m_AifSignalRoute.AifVarAttenInDB);
            }

            // Half-scale dither uses row 2's level, high full-scale uses row 3's, and other modes
            // add nothing.
            if (m_AifSignalRoute.AifDitherMode == ADCDitherMode.Half_Scale)
            {
                ifGain += DitherLevelFullScaleFractionInDB;
            }
            else if (m_AifSignalRoute.AifDitherMode == ADCDitherMode.Full_Scale_High)
            {
                ifGain += DitherLevelHighFullScaleFractionInDB;
            }

            return ifGain;
        }

        #endregion // Methods

        #region Event Handler

        private void DitherLevelRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index <= 1)
            {
                return;
            }
            double value = e.Value;
            // Converts the part of full scale left after dither to dB: 0.1 gives 20*log10(0.9),
            // about -0.92 dB. A value of 1 gives negative infinity and anything above 1 gives NaN.
            value = 20 * Math.Log10((1 - value));

            switch (index)
            {
                case 2:
                    m_DitherLevelFullScaleFractionInDB = value;
                    break;
                case 3:
                    m_DitherLevelHighFullScaleFractionInDB = value;
                    break;
                default:   // invalid
                    break;
            }
        }

        #endregion // Event Handler
        private double m_DitherLevelFullScaleFractionInDB;
        private double m_DitherLevelHighFullScaleFractionInDB;
    }
}
