// Stand-in for the receiver API's IF calibration (outside HADS): the calibrator of a digital IF
// receiver. As a plain simulated device it keeps what is written: whether the correction filter is
// used, the filter loaded, the trigger-delay adjustment (in samples), the ADC sample rate, whether
// the path is baseband and whether the spectrum is reversed. CalculateCorrectionFilter designs the
// correction filter of a measured complex frequency response (bins in FFT order, positive then
// negative frequencies): each bin is inverted when asked (the filter undoes the response), the bins
// are mirrored for a reversed spectrum, and the inverse FFT, rotated by half its length, gives
// causal taps with a delay of half the length; the step magnitude is the gain at 0 Hz.
using System;
using System.Linq;
using Agilent.CommonBaseband.DspLib;
using MathNet.Numerics.IntegralTransforms;
using SysComplex = System.Numerics.Complex;

namespace Agilent.CommonBaseband.HWControl
{
    public class IFCalibration : IFeldsparAlignment
    {
        private StepCalComplexResult m_CorrectionFilter;

        public bool CorrectionEnabled { get; set; }

        /// <summary>Trigger-delay adjustment the receiver adds to its correction filter delay, in samples.</summary>
        public double DelayAdjust { get; set; }

        public double AdcSampleRate { get; set; }

        public bool IsBaseband { get; set; }

        public bool ReverseFrequency { get; set; }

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
    }
}
