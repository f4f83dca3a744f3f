using System;
using System.Linq;
using System.Reflection;
using Agilent.CommonBaseband.HWControl;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// The EMC part, as far as it is in the build: the FFT windows the EMC generators weight the receiver
    /// data with (internal classes, reached by name).
    /// </summary>
    public class EmcWindowTests
    {
        [Fact]
        public void FftWindowsScaleTheirTapsAndFindTheScallopingOfATone()
        {
            Type gaussianType = typeof(HardwareManager).Assembly.GetType("HADS.SigAcq.GaussianWindow");
            object gaussian = Create(gaussianType, 1024, 10);
            IEmcFftWindow window = (IEmcFftWindow)gaussian;
            Assert.Equal(131071, window.Taps.Max());
            Assert.Equal(window.Taps.Sum() / (131072.0 * 1024), (double)gaussianType.GetProperty("Gain").GetValue(gaussian), 12);
            Assert.Equal(0.0, window.ComputeFreqResponse_dB(0), 9);
            Assert.True(window.ComputeScallopingLoss_dB() < 0);

            // A tone 0.3 bin right of the peak bin: the bins lie on the window's parabola in dB,
            // which falls 3.01 dB at half the RBW (10 bins).
            double rbwBins = 0.53031 / 0.053002072;
            double curvature = 10 * Math.Log10(0.5) / (rbwBins * rbwBins / 4);
            double[] p = new double[5];
            for (int k = -2; k <= 2; k++)
                p[k + 2] = -20 + curvature * (k - 0.3) * (k - 0.3);
            object[] args = { p[0], p[1], p[2], p[3], p[4], 0.0 };
            MethodInfo estimate = gaussianType.GetMethod("EstimateFftScallopingLoss_dB");
            Assert.Equal(-curvature * 0.09, (double)estimate.Invoke(gaussian, args), 9);
            Assert.Equal(0.3, (double)args[5], 9);
            args = new object[] { p[1], p[1], p[2], p[3], p[4], 0.0 };   // rises again two bins out
            Assert.Equal(0.0, (double)estimate.Invoke(gaussian, args));
            Assert.Equal(0.0, (double)args[5]);

            // The wide windows on the 16384-tap block scale array fall 3.01 dB at half their RBW too.
            foreach (int rbw in new[] { 500, 750 })
                Assert.Equal(-3.01, ((IEmcFftWindow)Create(gaussianType, 16384, rbw)).ComputeFreqResponse_dB(rbw / 2.0), 2);

            Exception e = Assert.Throws<TargetInvocationException>(() => Create(gaussianType, 1024, 12));
            Assert.IsType<ArgumentOutOfRangeException>(e.InnerException);

            object kaiser = Create(typeof(HardwareManager).Assembly.GetType("HADS.SigAcq.KaiserWindow"), 1024, 2);
            int[] taps = ((IEmcFftWindow)kaiser).Taps;
            Assert.Equal(131071, taps.Max());
            Assert.Equal(taps[0], taps[1023]);
            Assert.True(((IEmcFftWindow)kaiser).ComputeWindowArea() > 1.0);   // a tapered window is wider than one bin
        }

        private static object Create(Type type, int length, int rbwBins)
        {
            return type.GetMethod("CreateForGivenRbw").Invoke(null, new object[] { length, rbwBins });
        }
    }
}
