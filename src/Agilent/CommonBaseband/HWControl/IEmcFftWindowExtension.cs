/*
 * Derives window figures of merit from an IEmcFftWindow's integer taps without keeping state: a
 * gain normalized to a full-scale tap of 131072, an area ratio, the magnitude response in dB at a
 * fractional bin offset relative to DC, and the loss at half a bin.
 */
using System;
using System.Linq;

namespace Agilent.CommonBaseband.HWControl
{
    public static class IEmcFftWindowExtension
    {
        static Func<int, double> db;
        static Func<int, double> dc;

        public static double ComputeGain(this IEmcFftWindow fftWindow)
        {
            double gain = fftWindow.Taps.Sum() / (Convert.ToDouble(131072) * fftWindow.Taps.Length);
            return gain;
        }

        public static double ComputeWindowArea(this IEmcFftWindow fftWindow)
        {
            double sumsq = fftWindow.Taps.Select(x => (double)x * (double)x).Sum();
            double sq = fftWindow.Taps.Select(x => Convert.ToDouble(x)).Sum();
            // Equal taps give N*N*t²/(N*t)² = 1; any unequal taps give more than 1.
            double area = fftWindow.Taps.Length * sumsq / (sq * sq);
            return area;
        }

        public static double ComputeFreqResponse_dB(this IEmcFftWindow fftWindow, double binOffset)
        {
            double angFreq = 2.0 * Math.PI * binOffset / fftWindow.Taps.Length;
            double real = 0;
            double imag = 0;
            double tapsum = 0;
            for (int ii = 0; ii < fftWindow.Taps.Length; ii++)
            {
                real = real + (fftWindow.Taps[ii] * Math.Cos(angFreq * ii));
                imag = imag + (fftWindow.Taps[ii] * Math.Sin(angFreq * ii));
                tapsum = tapsum + fftWindow.Taps[ii];
            }
            // Subtracting 20*log10 of the tap sum normalizes to the DC response, so binOffset 0
            // gives 0 dB.
            double FreqResponse_dB = 10.0 * Math.Log10((real * real) + (imag * imag)) -
                20.0 * Math.Log10(tapsum);
            return FreqResponse_dB;
        }

        public static double ComputeScallopingLoss_dB(this IEmcFftWindow fftWindow)
        {
            return fftWindow.ComputeFreqResponse_dB(0.5);
        }
    }
}
