using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    /// <summary>
    /// Calculate the Gaussian window coefficients and gain.
    /// WindowLength = number of taps
    /// </summary>
    /// <remarks>
    /// Set window length appropriately depending on effective buffer size being used. 
    /// See windowLength parameter setting at File Arb architecture document within section: "BlockScale()".
    /// It is restated here:
    /// The only requirement is that the window is large enough to capture the first samples of a short capture S long. 
    /// If the capture is shorter than the FFT window (we call that a short capture), considering only an RBW 
    /// equal to 10 or above bins in our effective windows, it is a matter of checking 16384 > S > 16384 /(10+1), 
    /// or 16384>S>1489. We default to a buffer, half of the SCPI buffer FFT size (which is 32768, the BlockScale array is 16384, (16384) which is the minimum value.
    /// </remarks>
    internal class GaussianWindow : IEmcFftWindow, IFftScallopingLoss
    {
        /// <summary>
        /// Approximately recovers the RBW in bins from sigma, because each table entry has rbw
        /// times sigma near 0.53.
        /// </summary>
        private double m_rbw_bins;
        /// <summary>
        /// Parabola curvature in dB per bin squared, fixed so the level falls 3.01 dB at half the
        /// RBW.
        /// </summary>
        private double m_parabolicCurvature;

        /// <summary> Dictionary mapping rbw bins to sigma value </summary>
        static Dictionary<int, double> dictRbwToSigma = new Dictionary<int, double>

        // Rbw_bins, sigma
        { { 2, 0.265157068 },
          { 3, 0.176673579 },
          { 4, 0.132505182 },
          { 5, 0.106004145 },
          { 6, 0.088336788 },
          { 7, 0.075717247 },                
          { 8, 0.066252591 },
          { 9, 0.058891192 },
          { 10, 0.053002072 },
          { 15, 0.035334715 },
          { 20, 0.026501036 },
          { 30, 0.017667358 },
          { 50, 0.010600415 },
          { 75, 0.007066943},
          { 100, 0.005300207 },
          { 150, 0.003533472 }, 
          { 200, 0.002650103 }, 
          { 300, 0.001766763 }, 
          { 500, 0.001060041 }, 
          { 750, 0.000706694 }, 
        };

        /// <summary> Create the GaussianWindow taps array </summary>
        public static GaussianWindow CreateForGivenRbw(int windowLength, int rbw_bins)
        {
            double sigma;

            // Only the listed RBW values are accepted; for example, 12 throws
            // ArgumentOutOfRangeException.
            if (dictRbwToSigma.ContainsKey(rbw_bins))
                sigma = dictRbwToSigma[rbw_bins];
            else
                throw new ArgumentOutOfRangeException(string.Format("rbw_bins of {0} not found in dictionary", rbw_bins));

            return new GaussianWindow(windowLength, sigma);
        }

        public GaussianWindow(int windowLength, double sigma)
        {
            // Create the un-normalized Gaussian
            double[] UnScaled = GenerateGaussianWindow(windowLength, sigma);

            // BlockScale hardware array values to allow 131,071 DAC tap value
            double unScaledMax = UnScaled.Max();
            // Scales the peak to 131071; an empty window makes Max throw
            // InvalidOperationException.
            double scale = 131071 / unScaledMax;

            // Take care to ensure that the resulting window has a maximum of 131,071 for scaling accuracy
            Taps = UnScaled.Select(x => Convert.ToInt32(x * scale)).ToArray();

            // cache some values
            this.Gain = this.ComputeGain();
            WindowArea = this.ComputeWindowArea();
            // For sigma 0.053002072 this gives about 10.005 bins.
            m_rbw_bins = 0.53031 / sigma;
            // For 10 bins this is -3.0103 / 25, which is about -0.1204 dB per bin squared; it is
            // always negative.
            m_parabolicCurvature = 10 * Math.Log10(0.5) / (m_rbw_bins * m_rbw_bins / 4);

            // after modifying a windown the flag must be set so that SCPI apply is called next
            NeedsApply = true;
        }

        /// <summary> The fft window coefficients, which the fft engine uses to compute the weighted power spectrum </summary>
        public int[] Taps { get; private set; }

        /// <summary> Power loss due to fft windowing </summary>
        public double Gain { get; private set; }

        /// <summary> result of summing the window taps, an index into a block scale arrray </summary>
        public double WindowArea { get; private set; }
        public bool NeedsApply { get; set; }

        /// <summary> Returns an array for more freq bins, i.e., lower Rbw_bins results in a narrower curve</summary>
        public static double[] GenerateGaussianWindow(int windowLength, double sigma)
        {
            double[] window = new double[windowLength];

            // The centre is at index N/2, so the peak value of 1.0 falls on a tap only when the
            // length is even.
            double NN2 = windowLength / (double)2;

            for (int i = 0; i < windowLength; i++)
            {
                // compute the gaussian function
                double arg = (i - NN2) / NN2;
                double sig_xP2 = arg / sigma;
                double sig_xP2P2 = sig_xP2 * sig_xP2;

                window[i] = Math.Exp(-sig_xP2P2 / 2.0);
            }

            return window;
        }

        // Adapted from dsp\HadsToolbox\SpectrumAnalysis.cs EstimateFftScallopingLoss
        /// <summary>
        /// Calculates received power loss due to Fft scalloping based
        /// on the peak bin power and neighboring two bins' power.
        /// </summary>
        /// <remarks>
        /// The algorithms (no iterations, no convergence tolerance) are based on input test case studies,
        /// which have detected all the applicable cases with no errors.
        /// Previous algorithm was not stable enough for some applications and 
        /// used about 3 iterations or more to find the correct solution.
        /// The reason current code is doing just one iteration is because the 
        /// curvature factor is dependent on the EBW and fft points. 
        /// It has been found experimentally that the relation is linear with the 
        /// slope of one (with 2 bins correction).
        /// 1) Understanding the parabola shape requires 3 variables: a, b and c. Since 
        ///    we are assuming that a = 1, we need to solve for b and c.
        /// 2) We solve for b first using the outside 2 bin powers.  Then we find c using
        ///    b and using the "a" and one of the powers.
        /// 3) After optionally computing the bin offset, we use the offset and the
        ///    parabola fit to calculate the amplitude.
        /// 
        /// If the peak that is used to calculate the scalloping correction may be suppressed due
        /// to being an image signal (some spectrum analyzers are known to do this) the peak bin power 
        /// should be left at -INF.  This will force the algorithm to return no correction factor.
        /// <para/>
        /// Note that currently there is a dependency between this class and its client.
        /// The client that calls this method is responsible for ensuring that its client specified gaussian window (i.e., BlockScale)
        /// values are not clipped/saturated.
        /// If they are, this could throw off the parabola fit algorithm.
        /// In practice, the client usually calls the  base class <see cref="EmcDataProcessor.Apply"/> method to 
        /// specify the window, which will normally handle this.
        /// </remarks>
        /// <param name="left2BinsPower_dBm">Power in dBm two bins to the left (lower frequency) of the signal peak bin</param>
        /// <param name="leftBinPower_dBm">Power in dBm one bin to the left of the signal peak bin</param>
        ///<param name="peakBinPower_dBm">Power in dBm at the peak, i.e., the bin with the highest power</param>
        ///<param name="rightBinPower_dBm">Power in dBm one bin to the right (higher frequency) of signal peak bin</param>
        ///<param name="right2BinsPower_dBm">Power in dBm two bins to the right of the signal peak bin</param>
        ///<param name="fractionalBin">Estimated fractional bin offset of the peak, 0 when no correction is applied</param>
        /// <returns>
        /// Fft scalloping correction factor (in dB). The correction factor is positive when appropriate.
        /// A negative correction factor is not reported as of 2-20-15</returns>
        public double EstimateFftScallopingLoss_dB(
            double left2BinsPower_dBm,
            double leftBinPower_dBm,
            double peakBinPower_dBm,
            double rightBinPower_dBm,
            double right2BinsPower_dBm,
            out double fractionalBin)
        {
            fractionalBin = 0; // safe value until a correction is found

            // A NaN outer bin is treated as absent and skips this peak check.
            if (!double.IsNaN(left2BinsPower_dBm))
                if (left2BinsPower_dBm >= leftBinPower_dBm)
                    return 0;

            if (!double.IsNaN(right2BinsPower_dBm))
                if (right2BinsPower_dBm >= rightBinPower_dBm)
                    return 0;

            double deltaDb = leftBinPower_dBm - rightBinPower_dBm; // the left and right bin power difference in dB
            // An infinite left or right bin power leaves no usable difference, so no correction is
            // made.
            if (double.IsInfinity(deltaDb))
                return 0;

            // offset ratio based on equations derived from peak finding based on parabolic fit
            double offsetRatio = deltaDb / (4 * m_parabolicCurvature);

            // Fits that place the peak a full bin or more from the peak bin are rejected.
            if (Math.Abs(offsetRatio) >= 1)
                return 0;

            // compute k from used "a" and any power
            double k = -m_parabolicCurvature * (offsetRatio * offsetRatio);
            // Peak of the fitted parabola in dB.
            double tempPower = peakBinPower_dBm + k;

            // We now have the parabola function and can check the fit, i.e., will the inverted parabola fit inside the points?
            double calcLeft2BinsPower_dBm = tempPower + m_parabolicCurvature * (-2.0 - offsetRatio) * (-2.0 - offsetRatio);
            double calcLeftBinPower_dBm = tempPower + m_parabolicCurvature * (-1.0 - offsetRatio) * (-1.0 - offsetRatio);
            double calcRightBinPower_dBm = tempPower + m_parabolicCurvature * (1.0 - offsetRatio) * (1.0 - offsetRatio);
            double calcRight2BinsPower_dBm = tempPower + m_parabolicCurvature * (2.0 - offsetRatio) * (2.0 - offsetRatio);

            // Normally with a strong signal the maximum summed error is < 1e-16
            // With a weak signal the maximum summed error is < ~100e-12, i.e., ~100 microW
            //
            // If we have a strong signal and high error sum value, then we know that we cannot apply the correction factor since the parabola fit is not correct.
            // Note that this correction can only be applied with a relative weak test signal.
            double totalError = 0;
            // Errors are summed in linear power, and absent NaN outer bins are skipped.
            if (!double.IsNaN(left2BinsPower_dBm)) totalError += Math.Abs(Math.Pow(10, calcLeft2BinsPower_dBm / 10.0) - Math.Pow(10, left2BinsPower_dBm / 10.0));
            totalError += Math.Abs(Math.Pow(10, calcLeftBinPower_dBm / 10.0) - Math.Pow(10, leftBinPower_dBm / 10.0));
            totalError += Math.Abs(Math.Pow(10, calcRightBinPower_dBm / 10.0) - Math.Pow(10, rightBinPower_dBm / 10.0));
            if (!double.IsNaN(right2BinsPower_dBm)) totalError += Math.Abs(Math.Pow(10, calcRight2BinsPower_dBm / 10.0) - Math.Pow(10, right2BinsPower_dBm / 10.0));

            // compute the error threshold to see if we apply the correction factor
            double fringeEffectThreshold_mW = 0.272 * Math.Pow(10, tempPower / 10.0);

            // A fit error of 27.2% or more of the fitted peak's linear power rejects the
            // correction.
            if (totalError >= fringeEffectThreshold_mW)
                return 0;

            // fractionalBin is set only when a correction is returned, so it stays 0 on every
            // rejected path.
            fractionalBin = offsetRatio;
            return k;
        }
    }
}
