// Stand-in for the receiver API's EMC block settings of a receiver (outside HADS), as a plain
// simulated device: the block keeps what is written (the active measurement, its four detectors,
// the FFT and window lengths as powers of two, the overlap factor, the sample rate, dwell time,
// RBW and the detector gain compensation). The simulated FPGA has the EMC block. The library's own
// work is done here: SetDetectorModes reports an error (true) for a detector the block does not
// have; FindMaxOverlap gives the overlap, in percent, at which a new FFT starts every
// 1 / (2 * bins per RBW) of the window (75 % at 2 bins per RBW); SetWindowTaps makes a Gaussian
// window whose 3 dB bandwidth is the RBW at the FFT's sample rate (FFT size * RBW / bins per RBW),
// and SetTukeyWindowTaps a Tukey window whose cosine tapers are each as long as the shift.
using System;

namespace Agilent.CommonBaseband.HWControl.EMC
{
    public class EMCSettings
    {
        private const int sm_Detectors = 4;

        private readonly EMIDetectorModeType[] m_DetectorModes = new EMIDetectorModeType[sm_Detectors];
        private double[] m_WindowTaps = new double[0];

        public bool Available
        {
            get { return true; }
        }

        public MeasurementType ActiveMeasurement { get; set; }

        public int NumberOfDetectors { get; set; }

        /// <summary>log2 of the FFT length.</summary>
        public int FFTLength { get; set; }

        /// <summary>log2 of the window length in FFT lengths.</summary>
        public int WindowLength { get; set; }

        /// <summary>Samples the window moves between FFTs.</summary>
        public int OverlapFactor { get; set; }

        public double SampleRate { get; private set; }

        public double DwellTime { get; private set; }

        /// <summary>RBW the CISPR detectors were last looked up for.</summary>
        public double CISPRResolutionBandwidth { get; private set; }

        public double DetectorCompensation { get; private set; }

        /// <summary>True once the parameters were sent to the block.</summary>
        public bool Configured { get; private set; }

        public double[] WindowTaps
        {
            get { return m_WindowTaps; }
        }

        public EMIDetectorModeType GetDetectorMode(int detector)
        {
            return m_DetectorModes[detector];
        }

        /// <summary>Sets the detector's mode; true when the block has no such detector.</summary>
        public bool SetDetectorModes(EMIDetectorModeType mode, int detector)
        {
            if (detector < 0 || detector >= sm_Detectors)
                return true;
            m_DetectorModes[detector] = mode;
            Configured = false;
            return false;
        }

        public void FindCISPRDetectors(double rbw)
        {
            CISPRResolutionBandwidth = rbw;
        }

        public double FindMaxOverlap(int binsPerRbw, double rbw, int fftSize)
        {
            double overlap = 100.0 * (1.0 - 1.0 / (2.0 * Math.Max(1, binsPerRbw)));
            return Math.Min(overlap, 100.0 * (1.0 - 1.0 / Math.Max(1, fftSize)));
        }

        public void SetSampleRate(double sampleRate)
        {
            SampleRate = sampleRate;
        }

        public void SetDwellTime(double dwellTime)
        {
            DwellTime = dwellTime;
        }

        public void SetDetectorCompensation(double gain)
        {
            DetectorCompensation = gain;
        }

        public void SetWindowTaps(int taps, int fftSize, int binsPerRbw, double rbw, bool sidebandWithCarrier, bool sidebandOnly)
        {
            double sampleRate = fftSize * rbw / Math.Max(1, binsPerRbw);
            double sigmaF = (rbw / 2.0) / Math.Sqrt(Math.Log(2.0));
            double sigmaT = 1.0 / (2.0 * Math.PI * sigmaF);
            m_WindowTaps = new double[Math.Max(0, taps)];
            for (int n = 0; n < m_WindowTaps.Length; n++)
            {
                double t = (n - (m_WindowTaps.Length - 1) / 2.0) / sampleRate;
                m_WindowTaps[n] = Math.Exp(-t * t / (2.0 * sigmaT * sigmaT));
            }
            Configured = false;
        }

        public void SetTukeyWindowTaps(int taps, int fftSize, int binsPerRbw, int shift, double rbw, bool sidebandOnly)
        {
            m_WindowTaps = new double[Math.Max(0, taps)];
            int taper = Math.Min(Math.Max(0, shift), m_WindowTaps.Length / 2);
            for (int n = 0; n < m_WindowTaps.Length; n++)
            {
                int edge = Math.Min(n, m_WindowTaps.Length - 1 - n);
                m_WindowTaps[n] = (edge >= taper) ? 1.0 : 0.5 * (1.0 - Math.Cos(Math.PI * edge / taper));
            }
            OverlapFactor = shift;
            Configured = false;
        }

        /// <summary>Sends the parameters to the block; the simulated block already holds them.</summary>
        public void ConfigEMIParameters()
        {
            Configured = true;
        }

        #region Engine state, detector read-out and CISPR peak compensation

        // CISPR 16 measurement bandwidths (bands A, B, C/D and E).
        private static readonly double[] sm_CisprBandwidths = { 200.0, 9.0e3, 120.0e3, 1.0e6 };

        /// <summary>State of the EMC engine (idle, sweep setup, idle after a time-domain scan).</summary>
        public EMCState EMCCurrentState { get; set; }

        /// <summary>True while the short-time FFT engine is paused.</summary>
        public bool STFFTEnginePaused { get; internal set; }

        /// <summary>Volts per output unit of each detector: the detector gain compensation.</summary>
        public double[] DetectorScaleFactors
        {
            get
            {
                double[] factors = new double[sm_Detectors];
                for (int i = 0; i < factors.Length; i++)
                    factors[i] = DetectorCompensation;
                return factors;
            }
        }

        /// <summary>Detector output samples per second: one per FFT, which moves OverlapFactor samples.</summary>
        public double StandardDetectorOutSampleRate
        {
            get { return SampleRate / ((OverlapFactor > 0) ? OverlapFactor : (1 << FFTLength)); }
        }

        /// <summary>The first quasi-peak detector in use (CISPR or plain), -1 without one.</summary>
        public int CISPRCompensationQPDIndex
        {
            get
            {
                int index = FindDetector(EMIDetectorModeType.QPeakA);
                return (index >= 0) ? index : FindDetector(EMIDetectorModeType.QPeak);
            }
        }

        /// <summary>The first (RMS) average detector in use, -1 without one.</summary>
        public int CISPRCompensationRMSAvgIndex
        {
            get { return FindDetector(EMIDetectorModeType.Average); }
        }

        /// <summary>The first CISPR average detector in use, -1 without one.</summary>
        public int CISPRCompensationEMIAvgIndex
        {
            get { return FindDetector(EMIDetectorModeType.QPeakB); }
        }

        /// <summary>
        /// True when the CISPR detectors were looked up for a CISPR bandwidth and a peak detector
        /// runs beside a quasi-peak and an average detector, so the peak can be held above them.
        /// </summary>
        public bool IsCISPRComopensationNeeded
        {
            get
            {
                bool cisprRbw = Array.IndexOf(sm_CisprBandwidths, CISPRResolutionBandwidth) >= 0;
                bool peak = false;
                for (int i = 0; i < Math.Min(NumberOfDetectors, sm_Detectors); i++)
                    peak |= GetDetectorPeakCompensation(i);
                return cisprRbw && peak && CISPRCompensationQPDIndex >= 0
                    && (CISPRCompensationRMSAvgIndex >= 0 || CISPRCompensationEMIAvgIndex >= 0);
            }
        }

        /// <summary>True when the detector is in use and is a peak detector.</summary>
        public bool GetDetectorPeakCompensation(int detector)
        {
            if (detector < 0 || detector >= Math.Min(NumberOfDetectors, sm_Detectors))
                return false;
            EMIDetectorModeType mode = m_DetectorModes[detector];
            return mode == EMIDetectorModeType.Peak || mode == EMIDetectorModeType.PeakAB;
        }

        /// <summary>A peak reading is never below the quasi-peak or the RMS average of the same signal.</summary>
        public double PeakCompensationQPDandRMSAvg(double peak, double qpd, double rmsAverage)
        {
            return Math.Max(peak, Math.Max(qpd, rmsAverage));
        }

        /// <summary>A peak reading is never below the quasi-peak or the CISPR average of the same signal.</summary>
        public double PeakCompensationQPDandEMIAvg(double peak, double qpd, double emiAverage)
        {
            return Math.Max(peak, Math.Max(qpd, emiAverage));
        }

        /// <summary>
        /// Fills the first count readings (dB) of the monitor spectrum; false unless the spectrum
        /// measurement runs. The simulated engine sees no signal, so every detector reads the
        /// thermal noise floor in the RBW: -174 dBm/Hz + 10 log10(RBW).
        /// </summary>
        internal bool ReadDetectors(int count, double[] readings, double rbw)
        {
            if (ActiveMeasurement != MeasurementType.EMISpectrum || count > readings.Length)
                return false;
            double floor = -174.0 + ((rbw >= 1.0) ? 10.0 * Math.Log10(rbw) : 0.0);
            for (int i = 0; i < Math.Min(count, sm_Detectors); i++)
                readings[i] = floor;
            return true;
        }

        private int FindDetector(EMIDetectorModeType mode)
        {
            for (int i = 0; i < Math.Min(NumberOfDetectors, sm_Detectors); i++)
            {
                if (m_DetectorModes[i] == mode)
                    return i;
            }
            return -1;
        }

        #endregion
    }
}
