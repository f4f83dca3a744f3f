// Stand-in for the DSP library's signal-processing functions (outside HADS): an in-place complex
// FFT and the standard frequency response of a low-pass filter.
using System;

namespace Agilent.CommonBaseband.DspLib
{
    public static class Dsp
    {
        public enum FilterTypes
        {
            Kaiser_Low_Memory
        }

        /// <summary>Kaiser window beta of the response's transition (about 80 dB of stop-band).</summary>
        private const double KaiserBeta = 8.0;

        /// <summary>
        /// Magnitude response of a Kaiser low-pass at points frequency points from DC (point 0): 1 up
        /// to point filterLength, 0 from point filterLength * (1 + transitionWidth) on, and between
        /// them the falling integral of a Kaiser window. For example, 435.2 and 0.17647 over 512
        /// points fall from 1 to 0 between points 435.2 and 512.
        /// </summary>
        public static double[] FilterStdResponse(FilterTypes type, double filterLength, double transitionWidth, int points)
        {
            double pass = filterLength;
            double stop = filterLength * (1 + transitionWidth);
            const int steps = 256;
            double[] integral = new double[steps + 1];
            for (int k = 1; k <= steps; k++)
            {
                double r = 2.0 * (k - 0.5) / steps - 1;
                integral[k] = integral[k - 1] + BesselI0(KaiserBeta * Math.Sqrt(1 - r * r));
            }
            double[] response = new double[points];
            for (int i = 0; i < points; i++)
            {
                if (i <= pass)
                    response[i] = 1;
                else if (i >= stop)
                    response[i] = 0;
                else
                {
                    double x = (i - pass) / (stop - pass) * steps;
                    int k = (int)x;
                    double part = integral[k] + (x - k) * (integral[Math.Min(k + 1, steps)] - integral[k]);
                    response[i] = 1 - part / integral[steps];
                }
            }
            return response;
        }

        /// <summary>
        /// In-place FFT of n complex points held as re/im pairs (n a power of 2): isign 1 is the
        /// forward transform (exp(-j...)), -1 the inverse (exp(+j...)), scaled by 1/n.
        /// </summary>
        public static void fft(double[] data, int n, int isign)
        {
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    double t = data[2 * i]; data[2 * i] = data[2 * j]; data[2 * j] = t;
                    t = data[2 * i + 1]; data[2 * i + 1] = data[2 * j + 1]; data[2 * j + 1] = t;
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = (isign >= 0 ? -2 : 2) * Math.PI / len;
                for (int start = 0; start < n; start += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
                        int a = 2 * (start + k), b = 2 * (start + k + len / 2);
                        double xr = data[b] * wr - data[b + 1] * wi;
                        double xi = data[b] * wi + data[b + 1] * wr;
                        data[b] = data[a] - xr;
                        data[b + 1] = data[a + 1] - xi;
                        data[a] += xr;
                        data[a + 1] += xi;
                    }
                }
            }
            if (isign < 0)
                for (int i = 0; i < 2 * n; i++)
                    data[i] /= n;
        }

        /// <summary>Modified Bessel function of the first kind, order 0 (power series).</summary>
        internal static double BesselI0(double x)
        {
            double sum = 1, term = 1, q = x * x / 4;
            for (int k = 1; k < 50; k++)
            {
                term *= q / (k * (double)k);
                sum += term;
                if (term < sum * 1e-16)
                    break;
            }
            return sum;
        }
    }
}
