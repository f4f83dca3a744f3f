/*
 * Splits one wideband RF-to-IF flatness correction across two receivers. ReBind fetches the
 * receivers registered under ReceiverName and reverses the list, so index 0 pairs with the low
 * buffer and index 1 with the high. Init must run after Bind: it sizes each buffer from its own
 * receiver and sizes the combined base buffer to their sum. GenerateCompensation fills the
 * combined correction through the base class, then copies a window out of it for each receiver,
 * shifted by that NCO control's DeltaFrequency converted into frequency points.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Agilent.Physics;

using Agilent.SAPhysics;


namespace HADS
{
    public class DualWidebandRFtoIFCompensator : WidebandRFtoIFCompensator
    {
        List<ReceiverApiWrapper> m_ReceiverApis = null;
        Aif255NCOControl m_LowNcoControl = null;
        Aif255NCOControl m_HighNcoControl = null;
        double[] m_LowRfIfCorrection;
        double[] m_HighRfIfCorrection;

        public override void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);
            m_LowNcoControl = hwMgr.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
            m_HighNcoControl = hwMgr.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;
        }

        public override bool ReBind(HardwareManager hardwareManager)
        {
            m_ReceiverApis = hardwareManager.GetHardwareList<ReceiverApiWrapper>(ReceiverName);
            m_ReceiverApis.Reverse();
            return false;
        }

        public override void Init()
        {
            m_LowRfIfCorrection = new double[m_ReceiverApis[0].CorrectionFilterSize * 2];
            m_HighRfIfCorrection = new double[m_ReceiverApis[1].CorrectionFilterSize * 2];
            m_RfIfCorrection = new double[m_LowRfIfCorrection.Length + m_HighRfIfCorrection.Length];
        }

        public override void Clear()
        {
            m_correctionValid = false;
            if (m_RfIfCorrection != null)
            {
                m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_LowRfIfCorrection);
                m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_HighRfIfCorrection);
            }
        }

        public override bool GenerateCompensation(double freq, ArraySegment<double> freqPoints, ArrayList corrections)
        {
            m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_LowRfIfCorrection);
            m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_HighRfIfCorrection);
            m_correctionValid = false;

            bool ret = CalculateCompensation(freq, freqPoints, corrections, m_RfIfCorrection);
            if (ret)
            {
                // Spacing of the first two points stands in for the whole segment, so freqPoints
                // needs at least two entries. With zero spacing both ratios stay 0 and each window
                // is taken unshifted from the centre.
                double difFreqDelta = freqPoints.Array[freqPoints.Offset + 1] - freqPoints.Array[freqPoints.Offset];

                double ratio = 0;

                if (difFreqDelta != 0)
                {
                    // Converts DeltaFrequency into a shift in points. For example, 2.5e6 over a
                    // 1e6 spacing moves the low window 2.5 points.
                    ratio = m_LowNcoControl.DeltaFrequency / difFreqDelta;
                }
                FillInCorrectionArray(m_LowRfIfCorrection, m_RfIfCorrection, ratio);
                if (difFreqDelta != 0)
                {
                    ratio = m_HighNcoControl.DeltaFrequency / difFreqDelta;
                }
                FillInCorrectionArray(m_HighRfIfCorrection, m_RfIfCorrection, ratio);



                m_correctionValid = true;
                m_ReceiverApis[0].AddFlatnessCorrection(0, m_LowRfIfCorrection);
                m_ReceiverApis[1].AddFlatnessCorrection(0, m_HighRfIfCorrection);
            }
            return ret;
        }

        /// <summary>
        /// Copies a window centred in rfCorrection and shifted by offset points, interpolating
        /// linearly for fractional shifts. With rf length 12, dif length 4 and offset 2.25, the
        /// start is 2 + (12-4)/2 = 6, so dif[0] = rf[6] + 0.25*(rf[7]-rf[6]). The shifted window
        /// must stay inside rfCorrection.
        /// </summary>
        private void FillInCorrectionArray(double[] difCorrection, double[] rfCorrection, double offset)
        {
            int intOffset = (int)Math.Floor(offset);
            double fractionalOffset = offset - intOffset;
            intOffset += (rfCorrection.Length - difCorrection.Length) / 2;

            for (int i = 0; i < difCorrection.Length; ++i)
            {
                difCorrection[i] = rfCorrection[intOffset + i];
                // Fractions of 1e-6 or less count as whole-point shifts, which skips the read of
                // the following element.
                if (fractionalOffset > .000001)
                {
                    difCorrection[i] += (rfCorrection[intOffset + i + 1] - rfCorrection[intOffset + i]) * fractionalOffset;
                }
            }
        }
    }
}
