// Stand-in for the receiver API's IF calibration (outside HADS): the calibrator of a digital IF
// receiver. As a plain simulated device it keeps what is written: whether the correction filter is
// used, the filter loaded, the trigger-delay adjustment (in samples), the ADC sample rate, whether
// the path is baseband, whether the spectrum is reversed, the step-cal set-up and the adjustment
// loaded. CalculateCorrectionFilter designs the correction filter of a complex frequency response
// (bins in FFT order, positive then negative frequencies): each bin is inverted when asked (the
// filter undoes the response), the bins are mirrored for a reversed spectrum, and the inverse FFT,
// rotated by half its length, gives causal taps with a delay of half the length; the step magnitude
// is the gain at 0 Hz. The step calibration measures the simulated receiver's ideal flat path (a
// unit response over StepPoints bins); an abort event that is set ends the measurement with no
// result. Its filter is the inverse of the measured response times the adjustment loaded.
// The adjustment model is N cosine terms (a DCT) of the ratio of two step measurements' spectra
// (zoomed up over zoomed down) at the ncor bins of the passband around 0 Hz; LoadAdjustment gives
// the model's response at those ncor bins.
using System;
using System.Threading;
using Agilent.CommonBaseband.DspLib;
using MathNet.Numerics.IntegralTransforms;
using SysComplex = System.Numerics.Complex;

namespace Agilent.CommonBaseband.HWControl
{
    public class IFCalibration : IFeldsparAlignment
    {
        /// <summary>Bins of a step measurement: twice the 256-tap correction filter.</summary>
        protected const int StepPoints = 512;

        private StepCalComplexResult m_CorrectionFilter;
        private Complex[] m_Adjustment;

        public IFCalibration()
        {
            ncor = 64;
            N = 8;
        }

        public bool CorrectionEnabled { get; set; }

        /// <summary>Trigger-delay adjustment the receiver adds to its correction filter delay, in samples.</summary>
        public double DelayAdjust { get; set; }

        public double AdcSampleRate { get; set; }

        public bool IsBaseband { get; set; }

        public bool ReverseFrequency { get; set; }

        /// <summary>Offset of the step-cal signal from the IF centre, in Hz.</summary>
        public double IfFreqShift { get; set; }

        /// <summary>Further offset of the zoomed-up (+) and zoomed-down (-) model steps, in Hz.</summary>
        public double AdjFreqShift { get; set; }

        /// <summary>Passband bins the adjustment covers.</summary>
        public virtual int ncor { get; set; }

        /// <summary>Terms of the adjustment model.</summary>
        public int N { get; set; }

        /// <summary>Averages and options of the last SetUpStepCal.</summary>
        public int StepCalAverages { get; private set; }

        public CalOptions StepCalOptions { get; private set; }

        /// <summary>The filter loaded by SetCorrectionFilter; null until one is.</summary>
        public StepCalComplexResult CorrectionFilter
        {
            get { return m_CorrectionFilter; }
        }

        public void SetCorrectionFilter(StepCalComplexResult filter)
        {
            m_CorrectionFilter = filter;
        }

        public HADS.ChirpSignal CalculateCorrectionFilter(Complex[] frequencyResponse, bool invertResponse)
        {
            int n = frequencyResponse.Length;
            SysComplex[] bins = new SysComplex[n];
            for (int k = 0; k < n; k++)
            {
                // A reversed spectrum reads bin k from bin -k.
                Complex h = frequencyResponse[ReverseFrequency ? (n - k) % n : k];
                SysComplex value = new SysComplex(h.re, h.im);
                if (invertResponse)
                    value = (value == SysComplex.Zero) ? SysComplex.Zero : SysComplex.One / value;
                bins[k] = value;
            }
            double stepMagnitude = (n > 0) ? bins[0].Magnitude : 0.0;

            Fourier.Inverse(bins, FourierOptions.AsymmetricScaling);
            Complex[] taps = new Complex[n];
            for (int i = 0; i < n; i++)
            {
                SysComplex tap = bins[(i + n / 2) % n];
                taps[i] = new Complex(tap.Real, tap.Imaginary);
            }
            return new HADS.ChirpSignal(taps, stepMagnitude, n / 2);
        }

        public void SetUpStepCal(Receiver receiver, int averages, CalOptions options)
        {
            StepCalAverages = averages;
            StepCalOptions = options;
        }

        public RawStepResult MeasureStep(Receiver receiver, int averages, CalOptions options, WaitHandle abortEvent)
        {
            if (abortEvent != null && abortEvent.WaitOne(0))
                return null;
            Complex[] response = new Complex[StepPoints];
            for (int k = 0; k < StepPoints; k++)
                response[k] = new Complex(1.0, 0.0);
            return new RawStepResult(response);
        }

        /// <summary>The inverse of the measured response, times the adjustment loaded over its passband bins.</summary>
        public StepCalComplexResult CalculateCorrectionFilter(RawStepResult result, CalOptions options)
        {
            Complex[] response = (Complex[])result.StepData.Clone();
            if (m_Adjustment != null)
            {
                int n = response.Length;
                for (int i = 0; i < m_Adjustment.Length; i++)
                {
                    int k = (i - m_Adjustment.Length / 2 + n) % n;
                    double a = m_Adjustment[i].re;
                    response[k] = (a == 0.0) ? new Complex(0.0, 0.0) : response[k] / a;
                }
            }
            // A plain step-cal result (not the chirp filter type), as the debug files serialize it.
            HADS.ChirpSignal filter = CalculateCorrectionFilter(response, true);
            return new StepCalComplexResult(filter.Coefficients, filter.StepMagnitude, filter.Delay);
        }

        /// <summary>
        /// DCT of the ratio of the spectra of the two step filters at the passband bins; a zero in
        /// the lower filter's spectrum gives NaN terms.
        /// </summary>
        public void CreateAdjustment(Complex[] up, Complex[] down, out double[] model)
        {
            double[] ratio = PassbandMagnitude(up);
            double[] lower = PassbandMagnitude(down);
            int points = ratio.Length;
            for (int i = 0; i < points; i++)
                ratio[i] = (lower[i] == 0.0) ? double.NaN : ratio[i] / lower[i];

            model = new double[N];
            for (int t = 0; t < N; t++)
            {
                double sum = 0.0;
                for (int i = 0; i < points; i++)
                    sum += ratio[i] * Math.Cos(Math.PI * t * (i + 0.5) / points);
                model[t] = sum * ((t == 0) ? 1.0 : 2.0) / points;
            }
        }

        /// <summary>Loads the model and gives its response at the ncor passband bins.</summary>
        public Complex[] LoadAdjustment(double[] model)
        {
            Complex[] response = new Complex[ncor];
            for (int i = 0; i < ncor; i++)
            {
                double value = 0.0;
                for (int t = 0; t < model.Length; t++)
                    value += model[t] * Math.Cos(Math.PI * t * (i + 0.5) / ncor);
                response[i] = new Complex(value, 0.0);
            }
            m_Adjustment = response;
            return response;
        }

        /// <summary>Magnitude of the filter's spectrum at the ncor bins around 0 Hz, lowest first.</summary>
        private double[] PassbandMagnitude(Complex[] taps)
        {
            int n = taps.Length;
            SysComplex[] bins = new SysComplex[n];
            for (int i = 0; i < n; i++)
                bins[i] = new SysComplex(taps[i].re, taps[i].im);
            Fourier.Forward(bins, FourierOptions.AsymmetricScaling);
            int points = Math.Min(ncor, n);
            double[] magnitude = new double[points];
            for (int i = 0; i < points; i++)
                magnitude[i] = bins[(i - points / 2 + n) % n].Magnitude;
            return magnitude;
        }

        /// <summary>The kind of correction filter the calibration has in use.</summary>
        public CalibrationFilterType CurrentFilterType { get; set; }
    }
}
