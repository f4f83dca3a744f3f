/*
 * Builds a Kaiser window, rescales it so its largest tap is 131071, and rounds it to integer taps.
 * It then caches Gain and WindowArea from the IEmcFftWindow extension methods.
 * GenerateKaiserWindow supplies the floating-point shape through the BesselI0 approximation, and
 * CreateForGivenRbw maps a resolution bandwidth in bins to a beta through a fixed table.
 * EstimateFftScallopingLoss_dB separately estimates the scalloping loss and fractional bin offset
 * from up to five bin powers around a peak, and returns 0 when the bins do not fit its model.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    internal class KaiserWindow : IEmcFftWindow, IFftScallopingLoss
    {
        #region properties

        public int[] Taps { get; private set; }

        public double Gain { get; private set; }

        public double WindowArea { get; private set; }

        public bool NeedsApply { get; set; }
        #endregion

        public KaiserWindow(int windowLength, double beta)
        {
            {
                // this computes the kaiser window, using the intermediate array to get index of max coefficient
                // used for normalization and then scales up to make full amplitude.
                // then convert to array of integers.
                double[] w = GenerateKaiserWindow(windowLength, beta);
                double max = w.Max();
                // The generated window peaks at exactly 1.0 for odd lengths, so scale is 131071
                // there; for even lengths the peak is just below 1 and scale is slightly larger.
                // Convert.ToInt32 rounds to nearest, ties to even.
                double scale = 131071 / max;
                Taps = w.Select(x => Convert.ToInt32(x * scale)).ToArray();
            }
            // Must follow the Taps assignment, since both extension methods read Taps.
            Gain = this.ComputeGain();
            WindowArea = this.ComputeWindowArea();
            NeedsApply = true;
        }

        public static KaiserWindow CreateForGivenRbw(int windowLength, int rbw_bins)
        {
            double beta;
            // Only rbw_bins 2 is in the table; any other value throws.
            if (dictRbwToBeta.ContainsKey(rbw_bins))
            {
                beta = dictRbwToBeta[rbw_bins];
            }
            else
            {
                throw new ArgumentOutOfRangeException(String.Format("rbw_bins of {0} not found in dictionary", rbw_bins));
            }

            return new KaiserWindow(windowLength, beta);
        }

        private static Dictionary<int, double> dictRbwToBeta = new Dictionary<int, double>()
        {
            {2, 13.31606},
        };

        /// <summary>
        /// Polynomial approximation of the zeroth-order modified Bessel function, split at |x| =
        /// 3.75 into a series in (x/3.75)² and a series in 3.75/|x| scaled by e^|x|/√|x|; it is
        /// even in x.
        /// </summary>
        public static double BesselI0(double x)
        {
            double ax = Math.Abs(x);
            double result;
            if (ax < 3.75)
            {
                // expansion around x=0
                double temp = x / 3.75;
                temp *= temp;
                result = 1.0 + temp * (3.5156229 + temp * (3.0899424 + temp * (1.2067492 + temp * (0.2659732 + temp * (0.0360768 + temp * 0.0045813)))));
            }
            else
            {
                // expansion around x = infinity
                double temp = 3.75 / ax;
                result = Math.Exp(ax) / Math.Sqrt(ax) * (0.39894228 + temp * (0.01328592 + temp * (0.00225319 + temp * (-0.00157565 +
                    temp * (0.00916281 + temp * (-0.02057706 + temp * (0.02635537 + temp * (-0.01647633 + temp * 0.00392377))))))));
            }
            return result;
        }

        public static double[] GenerateKaiserWindow(int windowLength, double beta)
        {
            double[] window = new double[windowLength];
            double midPoint = (windowLength - 1) / 2.0;
            // constant*midPoint equals beta, so each sample is
            // I0(beta*sqrt(1-((n-m)/m)²))/I0(beta). Example windowLength 5: midPoint 2, the centre
            // sample is 1.0 and both end samples are 1/I0(beta).
            double constant = beta / midPoint;
            double denominator = BesselI0(constant * midPoint);
            for (int n = 0; n < windowLength; n++)
            {
                double square_root = Math.Sqrt(midPoint * midPoint - (n - midPoint) * (n - midPoint));
                double numerator = BesselI0(constant * square_root);
                window[n] = numerator / denominator;
            }
            return window;
        }

        #region IFftScallopingLoss

        public double EstimateFftScallopingLoss_dB(double left2BinsPower_dBm, double leftBinPower_dBm, double peakBinPower_dBm, double rightBinPower_dBm, double right2BinsPower_dBm, out double fractionalBin)
        {
            double scallopingLoss_dB = 0.0;
            fractionalBin = 0.0;

            // An outer bin at or above its inner neighbour means the spectrum does not fall away
            // from the peak, so no correction is made; a NaN outer bin counts as not supplied and
            // skips the check.
            if (!Double.IsNaN(left2BinsPower_dBm))
            {
                if (left2BinsPower_dBm >= leftBinPower_dBm)
                {
                    return 0.0;
                }
            }
            if (!Double.IsNaN(right2BinsPower_dBm))
            {
                if (right2BinsPower_dBm >= rightBinPower_dBm)
                {
                    return 0.0;
                }
            }
            // The dB difference between the right and left neighbours drives a cubic estimate f of
            // the peak offset; an infinite difference, such as from a bin at -infinity dBm, gives
            // no correction.
            double InstantaneousFrequency = rightBinPower_dBm - leftBinPower_dBm;
            if (Double.IsInfinity(InstantaneousFrequency))
            {
                return 0.0;
            }
            // Example: a difference of 10 dB gives f = 0.01548 - 0.8196 = -0.804, a loss of
            // 2.978*0.6466 ≈ 1.93 dB and fractionalBin ≈ 0.804, toward the right bin.
            double f = 0.00001548 * InstantaneousFrequency * InstantaneousFrequency * InstantaneousFrequency - 0.08196 * InstantaneousFrequency;
            if (Math.Abs(f) >= 1.0)
            {
                return 0.0;
            }
            scallopingLoss_dB = 2.978 * f * f;
            double a = peakBinPower_dBm + scallopingLoss_dB;
            double out_right2bins_power = a - 4.232 * f * f + 13.42 * f - 12.56;
            double out_right1bin_power = a - 3.227 * f * f + 6.127 * f - 3.01;
            double out_left1bin_power = a - 3.227 * f * f - 6.127 * f - 3.01;
            double out_left2bins_power = a - 4.232 * f * f - 13.42 * f - 12.56;
            double compare_squared_laplacian_diff = 0.0;
            // Predicted neighbour powers are compared in linear units with the measured bins of
            // the opposite side (right predictions against left measurements and the reverse);
            // outer terms are added only when supplied.
            if (!Double.IsNaN(left2BinsPower_dBm))
            {
                compare_squared_laplacian_diff = compare_squared_laplacian_diff + Math.Abs(Math.Pow(10.0, (out_right2bins_power / 10.0)) -
                    Math.Pow(10.0, (left2BinsPower_dBm / 10.0)));
            }
            compare_squared_laplacian_diff = compare_squared_laplacian_diff + Math.Abs(Math.Pow(10.0, (out_right1bin_power / 10.0)) - Math.Pow(10.0, (leftBinPower_dBm / 10.0))) + Math.Abs(Math.Pow(10.0, (out_left1bin_power / 10.0)) -
                Math.Pow(10.0, (rightBinPower_dBm / 10.0))); if (!Double.IsNaN(right2BinsPower_dBm))
            {
                compare_squared_laplacian_diff = compare_squared_laplacian_diff + Math.Abs(Math.Pow(10.0, (out_left2bins_power / 10.0)) - Math.Pow(10.0, (right2BinsPower_dBm / 10.0)));
            }

            // If the summed mismatch reaches 0.272 of the corrected peak power in linear units,
            // the estimate is rejected and fractionalBin stays 0.
            double criteria = 0.272 * Math.Pow(10.0, (a / 10.0));
            if (compare_squared_laplacian_diff >= criteria)
            {
                return 0.0;
            }
            else
            {
                fractionalBin = -f;
                return scallopingLoss_dB;
            }
        }
        #endregion
    }
}
