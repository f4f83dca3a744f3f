using System;
using HADS.SigAcq;
using Xunit;

namespace HADS.Tests
{
    /// <summary>
    /// J40, as far as its files build: the channel-filter weights the list sequencer sums its FFT
    /// bins with (the generator and its trigger wait for the receiver files).
    /// </summary>
    public class P15ListSeqTests
    {
        [Fact]
        public void BoxCarWeightsTheEdgeBinsByTheirShareOfTheChannel()
        {
            PowerChannelFilterWeights w = PowerChannelFilterWeights.GenerateChannelFilterWeights(
                Channel(2.0, 0.3, PowerRequestFunction.Average, PowerChannelFilterType.BoxCar, 0), 8, 1.0, 100.0, 3.0);
            Assert.Equal(3, w.NumBins);
            Assert.Equal(new[] { 99.0, 100.0, 101.0 }, w.BinFrequencies);
            Assert.Equal(new[] { 7.0, 0.2, 0.0, 1.0, 1.0, 0.8 }, Weights(w, 3));      // bin -1 wraps to 7
            Assert.Equal(Math.Pow(10, 0.3), w.GetCompensationSquared(1), 12);

            // Both edges in one bin: the overlap of the two partial weights.
            PowerChannelFilterWeights narrow = PowerChannelFilterWeights.GenerateChannelFilterWeights(
                Channel(0.4, 0.1, PowerRequestFunction.MaximumAverage, PowerChannelFilterType.BoxCar, 0), 8, 1.0, 0.0, 0.0);
            Assert.Equal(1, narrow.NumBins);
            Assert.Equal(0.4, Weights(narrow, 1)[1], 12);

            // A peak counts its edge bins fully; a channel past the FFT edge is refused.
            PowerChannelFilterWeights peak = PowerChannelFilterWeights.GenerateChannelFilterWeights(
                Channel(2.0, 0.3, PowerRequestFunction.MaximumPeak, PowerChannelFilterType.BoxCar, 0), 8, 1.0, 0.0, 0.0);
            Assert.Equal(new[] { 7.0, 1.0, 0.0, 1.0, 1.0, 1.0 }, Weights(peak, 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => PowerChannelFilterWeights.GenerateChannelFilterWeights(
                Channel(2.0, 3.5, PowerRequestFunction.Average, PowerChannelFilterType.BoxCar, 0), 8, 1.0, 0.0, 0.0));
        }

        [Fact]
        public void RootRaisedCosineWeightsAreTheRaisedCosineAndFlatnessScalesEachBin()
        {
            PowerChannelFilterWeights w = PowerChannelFilterWeights.GenerateChannelFilterWeights(
                Channel(4.0, 0.0, PowerRequestFunction.Average, PowerChannelFilterType.RootRaisedCosine, 0.5), 8, 1.0, 0.0, 0.0);
            Assert.Equal(7, w.NumBins);                                     // bins -3..3 within (1+alpha)*bw
            double[] weights = Weights(w, 7);
            Assert.Equal(5.0, weights[0]);                                  // bin -3 wraps to 5
            Assert.Equal(0.0, weights[1], 12);                              // at the upper breakpoint
            Assert.Equal(0.5, weights[3], 12);                              // 2 Hz off: cos^2(pi/4)
            Assert.Equal(1.0, weights[7], 12);                              // flat part

            w.SetFlatnessCompensations(new ArraySegment<double>(new[] { 9.0, 0, 0, 0, 10.0, 0, 0, 0 }, 1, 7));
            Assert.Equal(10.0, w.GetCompensationSquared(3), 12);
            Assert.Equal(1.0, w.GetCompensationSquared(0), 12);
        }

        private static SacqPowerChannelConfig Channel(double bw, double offset, PowerRequestFunction function,
            PowerChannelFilterType type, double alpha)
        {
            SacqPowerChannelConfig c = new SacqPowerChannelConfig();
            c.Bandwidth_Hz = bw;
            c.OffsetFreq_Hz = offset;
            c.Function = function;
            c.FilterType = type;
            c.FilterAlpha = alpha;
            return c;
        }

        /// <summary>(fftIndex, weight² to 12 places) of each bin, flattened.</summary>
        private static double[] Weights(PowerChannelFilterWeights w, int count)
        {
            double[] r = new double[count * 2];
            for (int i = 0; i < count; i++)
            {
                int fftIndex;
                double weight;
                w.GetWeightSquared(i, out fftIndex, out weight);
                r[2 * i] = fftIndex;
                r[2 * i + 1] = Math.Round(weight, 12);
            }
            return r;
        }
    }
}
