using System;

namespace HADS.SigAcq
{
    /// <summary>
    /// Level of the wideband ADC relative to its full scale, in dBFS, measured by the AIF255 ADC
    /// power detector: 20 log10 of the RMS it reads over the RMS of a full-scale sine (the 14-bit
    /// ADC's 8192 counts peak, over the square root of 2).
    /// </summary>
    public class Aif255DBFSDetector : LogicalMeasHW
    {
        public string PowerDetectorName = "Aif255AdcPowerDetector";
        public double FullScaleRms = 8192.0 / Math.Sqrt(2.0);

        private Aif255AdcPowerDetector m_PowerDetector;

        public override void Bind(HardwareManager hwMgr)
        {
            m_PowerDetector = hwMgr.GetHardware(PowerDetectorName) as Aif255AdcPowerDetector;
        }

        /// <summary>The ADC level in dBFS now (negative infinity when no power is read).</summary>
        public double DBFS
        {
            get
            {
                double rms = m_PowerDetector.ReadRmsVoltage();
                return 20.0 * Math.Log10(rms / FullScaleRms);
            }
        }
    }
}
