/*
 * Computes which FFT bins fall inside a power channel and how each bin is weighted and compensated
 * when summing power. GenerateChannelFilterWeights picks a box-car or root-raised-cosine subclass
 * from the channel's FilterType and throws NotImplementedException for any other type. Each
 * subclass constructor fixes StartBin, NumBins and the absolute BinFrequencies. A caller then
 * walks index 0 to NumBins-1, getting the FFT index and weight from GetWeightSquared and the
 * linear correction from GetCompensationSquared. SetFlatnessCompensations is optional but sizes
 * its table from NumBins, so it must run after NumBins has its final value.
 */
using System;
using System.Linq;
using Agilent.Physics;

namespace HADS.SigAcq
{
    public abstract class PowerChannelFilterWeights
    {
        /// <summary>
        /// Linear power factor from offset_dB; it applies to every bin.
        /// </summary>
        private double m_gainCompensationSquared = 1.0;
        protected double m_fftBinSpacing_Hz;
        protected int m_startBin;
        protected int m_numBins;

        /// <summary>
        /// Null until SetFlatnessCompensations runs; holds one linear power factor per channel bin.
        /// </summary>
        private double[] m_flatnessSquaredCompensations;

        public abstract double[] BinFrequencies { get; }

        public PowerChannelFilterWeights(double offset_dB)
        {
            // dB to linear power: offset_dB 3 gives about 1.995, and 0 gives 1.
            m_gainCompensationSquared = Math.Pow(10.0, offset_dB / 10.0);
        }

        public abstract void GetWeightSquared(int index, out int fftIndex, out double weightSquared);

        public static PowerChannelFilterWeights GenerateChannelFilterWeights(SacqPowerChannelConfig channelParameters,
            int fftLength, double fftBinSpacing_Hz, double fftCenterFrequency, double offset_dB)
        {
            switch (channelParameters.FilterType)
            {
                case PowerChannelFilterType.BoxCar:
                    return new BoxCarChannelFilterWeights(channelParameters, fftLength, fftBinSpacing_Hz,
                        fftCenterFrequency, offset_dB);
                case PowerChannelFilterType.RootRaisedCosine:
                    return new RootRaisedCosineFilterWeights(channelParameters, fftLength, fftBinSpacing_Hz,
                        fftCenterFrequency, offset_dB);
                default:
                    throw new NotImplementedException();
            }
        }

        public double FftBinSpacing_Hz
        {
            get
            {
                return m_fftBinSpacing_Hz;
            }
        }

        public int StartBin
        {
            get
            {
                return m_startBin;
            }
        }

        /// <summary>
        /// The setter is public, but GetCompensationSquared indexes the flatness table that was
        /// sized by this value when SetFlatnessCompensations ran.
        /// </summary>
        public int NumBins
        {
            get
            {
                return m_numBins;
            }
            set
            {
                m_numBins = value;
            }
        }

        /// <summary>
        /// Reads NumBins values starting at the segment's Offset in its underlying array, so the
        /// segment must hold at least NumBins entries; each dB value becomes a linear power factor.
        /// </summary>
        public void SetFlatnessCompensations(ArraySegment<double> flatnessCompensation_dB)
        {
            m_flatnessSquaredCompensations = new double[m_numBins];
            for (int i = 0; i < m_numBins; i++)
            {
                double comp_dB = flatnessCompensation_dB.Array[i + flatnessCompensation_dB.Offset];
                double compSqr = Math.Pow(10.0, comp_dB / 10.0);
                m_flatnessSquaredCompensations[i] = compSqr;
            }
        }

        /// <summary>
        /// Returns the gain factor times the bin's flatness factor, or the gain factor alone when
        /// no flatness table is set.
        /// </summary>
        public double GetCompensationSquared(int index)
        {
            double compensationSquared = m_gainCompensationSquared;
            if (m_flatnessSquaredCompensations != null)
            {
                compensationSquared *= m_flatnessSquaredCompensations[index];
            }
            return compensationSquared;
        }
    }

    public class BoxCarChannelFilterWeights : PowerChannelFilterWeights
    {
        private int m_fftLength;
        private double m_startBinWeight;
        private double m_stopBinWeight;
        private int m_numBinsMinus1;
        private double m_offsetFrequency_Hz;
        private double m_fftCenterFrequency_Hz;
        private double[] m_binFrequencies_Hz;

        public BoxCarChannelFilterWeights(SacqPowerChannelConfig channelParameters,
            int fftLength, double fftBinSpacing_Hz, double fftCenterFrequency, double offset_dB) :
            base(offset_dB)
        {
            m_fftLength = fftLength;
            m_fftBinSpacing_Hz = fftBinSpacing_Hz;
            m_offsetFrequency_Hz = channelParameters.OffsetFreq_Hz;
            m_fftCenterFrequency_Hz = fftCenterFrequency;
            double startFreq_Hz = m_offsetFrequency_Hz - (channelParameters.Bandwidth_Hz / 2.0);
            double endFreq_Hz = m_offsetFrequency_Hz + (channelParameters.Bandwidth_Hz / 2.0);
            double startBinValue = startFreq_Hz / m_fftBinSpacing_Hz;
            // Math.Round rounds ties to even, so an edge exactly halfway between bins goes to the
            // even bin.
            m_startBin = (int)Math.Round(startBinValue);
            // Bins are signed offsets from the FFT centre and must lie in -fftLength/2 to
            // (fftLength+1)/2-1; for fftLength 1024 that is -512 to 511.
            if (m_startBin < (-fftLength / 2) || m_startBin > ((fftLength + 1) / 2 - 1))
            {
                throw new ArgumentOutOfRangeException();
            }
            double stopBinValue = endFreq_Hz / m_fftBinSpacing_Hz;
            int stopBin = (int)Math.Round(stopBinValue);
            if (stopBin < (-fftLength / 2) || stopBin > ((fftLength + 1) / 2 - 1))
            {
                throw new ArgumentOutOfRangeException();
            }
            if ((channelParameters.Function == PowerRequestFunction.AverageEstimate) ||
                (channelParameters.Function == PowerRequestFunction.Average) ||
                (channelParameters.Function == PowerRequestFunction.MaximumAverage))
            {
                // For averaging functions, each edge bin is weighted by the fraction of it inside
                // the channel. Example: spacing 10 Hz, offset 0 and bandwidth 95 Hz put the edges
                // at -4.75 and 4.75 bins, rounded to -5 and 5. Each edge weight is 0.25, and the
                // 11 bins sum to 9.5 = 95/10.
                m_startBinWeight = (double)m_startBin + 0.5 - startBinValue;
                m_stopBinWeight = stopBinValue - ((double)stopBin - 0.5);
                if (m_startBin == stopBin)
                {
                    // When both edges round to the same bin, the covered fraction is start weight
                    // + stop weight - 1; edges at 2.1 and 2.3 bins give 0.4 + 0.8 - 1 = 0.2.
                    m_startBinWeight = m_startBinWeight + m_stopBinWeight - 1.0;
                    m_stopBinWeight = 0.0;
                }
            }
            else // Assume maximum peak
            {
                // Any other function gives full weight to both edge bins.
                m_startBinWeight = 1.0;
                m_stopBinWeight = 1.0;
            }
            m_numBinsMinus1 = Math.Abs(stopBin - m_startBin);
            m_numBins = m_numBinsMinus1 + 1;
            // Absolute frequency of each bin: the signed bin number times the spacing, plus the
            // FFT centre frequency.
            m_binFrequencies_Hz = Enumerable.Range(m_startBin, m_numBins).Select(bin => (bin * m_fftBinSpacing_Hz) + m_fftCenterFrequency_Hz).ToArray();
        }

        public override double[] BinFrequencies
        {
            get
            {
                return m_binFrequencies_Hz;
            }
        }

        public override void GetWeightSquared(int index, out int fftIndex, out double weightSquared)
        {
            // Negative bin numbers wrap to the upper half of the FFT array by adding fftLength.
            fftIndex = m_startBin + index;
            if (fftIndex < 0)
            {
                fftIndex = fftIndex + m_fftLength;
            }
            // Index 0 is checked first, so a single-bin channel uses only the start weight, which
            // already holds the combined fraction; every interior bin gets 1.
            if (index == 0)
            {
                weightSquared = m_startBinWeight;
                return;
            }
            else if (index == m_numBinsMinus1)
            {
                weightSquared = m_stopBinWeight;
                return;
            }
            weightSquared = 1.0;
        }
    }

    public class RootRaisedCosineFilterWeights : PowerChannelFilterWeights
    {
        private RootRaisedCosineFilter m_RootRaisedCosineFilter;
        private double m_channelFreq_Hz;
        private int m_fftLength;
        private double m_offsetFrequency_Hz;
        private double m_fftCenterFrequency_Hz;
        private double[] m_binFrequencies_Hz;

        public RootRaisedCosineFilterWeights(SacqPowerChannelConfig channelParameters,
            int fftLength, double fftBinSpacing_Hz, double fftCenterFrequency, double offset_dB) :
            base(offset_dB)
        {
            m_RootRaisedCosineFilter = new RootRaisedCosineFilter(channelParameters.Bandwidth_Hz,
                channelParameters.FilterAlpha);
            m_channelFreq_Hz = channelParameters.OffsetFreq_Hz;
            m_fftLength = fftLength;
            m_fftBinSpacing_Hz = fftBinSpacing_Hz;
            m_fftCenterFrequency_Hz = fftCenterFrequency;
            double alphaFactor = (1.0 + channelParameters.FilterAlpha);
            m_offsetFrequency_Hz = channelParameters.OffsetFreq_Hz;
            // The passband extends to (1+alpha) times half the bandwidth, and Ceiling and Floor
            // keep only bins inside that span. Example: bandwidth 100 Hz, alpha 0.22, spacing 10
            // Hz and offset 0 give ±61 Hz, bins -6 to 6, 13 bins.
            double startFreq_Hz = m_offsetFrequency_Hz - (alphaFactor * channelParameters.Bandwidth_Hz / 2.0);
            double endFreq_Hz = m_offsetFrequency_Hz + (alphaFactor * channelParameters.Bandwidth_Hz / 2.0);
            m_startBin = (int)Math.Ceiling(startFreq_Hz / m_fftBinSpacing_Hz);
            if (m_startBin < (-fftLength / 2) || m_startBin > ((fftLength + 1) / 2 - 1))
            {
                throw new ArgumentOutOfRangeException();
            }
            int stopBin = (int)Math.Floor(endFreq_Hz / m_fftBinSpacing_Hz);
            if (stopBin < (-fftLength / 2) || stopBin > ((fftLength + 1) / 2 - 1))
            {
                throw new ArgumentOutOfRangeException();
            }
            m_numBins = Math.Abs(stopBin - m_startBin) + 1;
            m_binFrequencies_Hz = Enumerable.Range(m_startBin, m_numBins).Select(bin => (bin * m_fftBinSpacing_Hz) + m_fftCenterFrequency_Hz).ToArray();
        }

        public override double[] BinFrequencies
        {
            get
            {
                return m_binFrequencies_Hz;
            }
        }

        /// <summary>
        /// The magnitude is 1 up to (1-alpha)*rate/2, rolls off as a cosine to 0 at
        /// (1+alpha)*rate/2, and is 0 beyond that.
        /// </summary>
        private class RootRaisedCosineFilter
        {
            private double m_symbolRate;
            private double m_alpha;
            private double m_lowerBreakPoint_Hz;
            private double m_upperBreakPoint_Hz;
            private double m_constant1;
            private double m_constant2;

            public RootRaisedCosineFilter(double symbolRate, double alpha)
            {
                m_symbolRate = symbolRate;
                m_alpha = alpha;
                m_lowerBreakPoint_Hz = (1.0 - alpha) * symbolRate / 2.0;
                m_upperBreakPoint_Hz = (1.0 + alpha) * symbolRate / 2.0;
                // constant1 and constant2 make the cosine argument 0 at the lower break point and
                // pi/2 at the upper one.
                m_constant1 = Math.PI / (2.0 * symbolRate * alpha);
                m_constant2 = symbolRate * (1.0 - alpha) / 2.0;
            }

            public double GetMagnitude(double freq)
            {
                double freqAbs = Math.Abs(freq);
                double magnitude;
                if (freqAbs <= m_lowerBreakPoint_Hz)
                {
                    magnitude = 1.0;
                }
                else if (freqAbs <= m_upperBreakPoint_Hz)
                {
                    magnitude = Math.Cos(m_constant1 * (freqAbs - m_constant2));
                }
                else
                {
                    magnitude = 0.0;
                }
                return magnitude;
            }
        }

        public override void GetWeightSquared(int index, out int fftIndex, out double weightSquared)
        {
            // The modulo wrap maps negative bin numbers to the upper half of the FFT array.
            fftIndex = ((m_startBin + index) + m_fftLength) % m_fftLength;
            // The offset is taken from the channel centre, both relative to the FFT centre,
            // without m_fftCenterFrequency_Hz; squaring the magnitude gives a power weight.
            double freqOffset = ((m_startBin + index) * m_fftBinSpacing_Hz) - m_channelFreq_Hz;
            double mag = m_RootRaisedCosineFilter.GetMagnitude(freqOffset);
            weightSquared = mag * mag;
        }
    }
}
