using System;
using System.Collections;

namespace HADS
{
    /// <summary>
    /// Overload thresholds of the Rev1 RF preselector. The tables, the interpolation and the
    /// temperature correction are those of RFPreselOverload; the Rev1 overload detectors take
    /// their thresholds through 12-bit DACs, on which the Rev1 preselector writes 1023 to the
    /// path it does not use. So the value runs from 0 to 1023, and 1023 stands where the base
    /// gives its byte maximum 255 (no table entry, or a band of neither filter path).
    /// </summary>
    public class RFPreselOverloadRev1 : RFPreselOverload
    {
        public const int MaxOverloadDac = 1023;

        public override int CalculatedOverloadDacValueWithTempCoeff(RFPresel_BandLockEnum band, double startFrequency, double stopFrequency, InputPortSelectEnum rfPort, double rbw, RFPresel_BandLockEnum bandlock)
        {
            string str_band = band.ToString();
            bool radiated = str_band.Contains("Radiated");
            if (!radiated && !str_band.Contains("Conducted"))
            {
                return MaxOverloadDac;
            }

            // Zero span interpolates at the frequency; a sweep takes the band's first row.
            bool zeroSpan = (startFrequency == stopFrequency);
            double overloadDac = GetInterpolatedOverloadDAC(band, zeroSpan ? startFrequency : 0.0, zeroSpan, rfPort, MaxOverloadDac);

            // RF2 uses its own calibration only while its data is valid, as the DAC tables do.
            bool rf2 = (rfPort == InputPortSelectEnum.RFInput2 && m_Rf2OverloadDataValid);
            double tempAtAdjustment;
            if (radiated)
            {
                tempAtAdjustment = rf2 ? m_Rf2RadiatedTempAtTimeOfOverloadAdjustmentInDegC : m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else
            {
                tempAtAdjustment = rf2 ? m_Rf2ConductedTempAtTimeOfOverloadAdjustmentInDegC : m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            Hashtable slopes = rf2 ? m_Rf2RFPreselOverloadTempSlopeHt : m_Rf1RFPreselOverloadTempSlopeHt;
            double tempCoeff = Convert.ToDouble(slopes[str_band]);

            int finalOverloadDac = (int)Math.Round(overloadDac * Math.Pow(10, (m_currentTemperature - tempAtAdjustment) * tempCoeff));
            return Math.Max(0, Math.Min(MaxOverloadDac, finalOverloadDac));
        }
    }
}
