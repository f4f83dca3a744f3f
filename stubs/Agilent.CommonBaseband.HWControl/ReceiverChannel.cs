// Stand-in for one channel of the receiver API's FPGA receiver (outside HADS), as a plain simulated
// device: it keeps its sample rates, the settings of its input and channel filters and of its
// accumulation, its data input and output selections and its capture size. Capture memory holds raw ADC words: one 16-bit
// sample per word, or two per word (low half first) when the data sample size is 32 bits.
// ScaleData turns such words into volts (full scale 32768 counts = 1 V, times the gain
// compensation) and flags an over-range when a sample reaches full scale.
using System;

namespace Agilent.CommonBaseband.HWControl
{
    public class ReceiverChannel
    {
        public enum DataTypes
        {
            Combined,
            Complex,
            ChannelsIandQ,
            MagnitudeSquared
        }

        public enum DataSelection
        {
            Disabled,
            Combined,
            ChannelOne,
            ChannelTwo
        }

        public enum DataSizes
        {
            SixteenBit,
            ThirtyTwoBit
        }

        public enum TriggerSources
        {
            None,
            Internal
        }

        public enum TriggerModes
        {
            Off,
            Single,
            First,
            All,
            External,
            FirstLastRapid,
            TriggerQualificationHighLow,
            TriggerQualificationLowHigh,
            TriggerQualificationInTime,
            TriggerQualificationOutOfTime
        }

        private const double sm_FullScaleCounts = 32768.0;

        private double m_InputSampleRate;
        private readonly Filter m_ChannelFilter = new Filter();
        private readonly Filter m_InputFilter = new Filter();
        private readonly Accumulation m_Accumulation = new Accumulation();

        /// <summary>The channel starts at its input sample rate.</summary>
        public ReceiverChannel(double inputSampleRate)
        {
            m_InputSampleRate = inputSampleRate;
            SampleRate = inputSampleRate;
            BlocksPerCapture = 1;
            AutoDataOutput = true;
        }

        /// <summary>Rate of the samples that enter the channel, in samples per second.</summary>
        public double InputSampleRate
        {
            get { return m_InputSampleRate; }
            set { m_InputSampleRate = value; }
        }

        public double SampleRate { get; set; }

        public Filter ChannelFilter
        {
            get { return m_ChannelFilter; }
        }

        public Filter InputFilter
        {
            get { return m_InputFilter; }
        }

        public Accumulation Accumulation
        {
            get { return m_Accumulation; }
        }

        public DataSelection InputDataSelect { get; set; }

        public DataTypes OutputDataType { get; set; }

        public DataSizes DataSampleSize { get; set; }

        public TriggerSources TriggerSource { get; set; }

        /// <summary>Samples of one block.</summary>
        public int BlockSize { get; set; }

        public int BlocksPerCapture { get; set; }

        /// <summary>Frequency the channel's digital down-converter shifts to 0 Hz.</summary>
        public double CenterFrequency { get; set; }

        /// <summary>True sends the data as it is captured; false keeps it in memory until read.</summary>
        public bool AutoDataOutput { get; set; }

        /// <summary>Samples one capture of the channel holds.</summary>
        internal int CaptureSamples
        {
            get { return Math.Max(0, BlockSize) * Math.Max(1, BlocksPerCapture); }
        }

        /// <summary>Raw words one capture of the channel takes in memory.</summary>
        internal int CaptureWords
        {
            get
            {
                int samples = CaptureSamples;
                return (DataSampleSize == DataSizes.ThirtyTwoBit) ? (samples + 1) / 2 : samples;
            }
        }

        public static void ScaleData(ArraySegment<int> source, ArraySegment<double> destination, DataTypes type,
            DataSizes size, double gainCompensation, ref bool overRange)
        {
            double scale = gainCompensation / sm_FullScaleCounts;
            int n = Math.Min(destination.Count, Samples(source, size));
            for (int i = 0; i < n; i++)
            {
                int counts = Sample(source, size, i, ref overRange);
                destination.Array[destination.Offset + i] = counts * scale;
            }
        }

        public static void ScaleData(ArraySegment<int> source, ArraySegment<float> destination, DataTypes type,
            DataSizes size, double gainCompensation, ref bool overRange)
        {
            double scale = gainCompensation / sm_FullScaleCounts;
            int n = Math.Min(destination.Count, Samples(source, size));
            for (int i = 0; i < n; i++)
            {
                int counts = Sample(source, size, i, ref overRange);
                destination.Array[destination.Offset + i] = (float)(counts * scale);
            }
        }

        private static int Samples(ArraySegment<int> source, DataSizes size)
        {
            return (size == DataSizes.ThirtyTwoBit) ? 2 * source.Count : source.Count;
        }

        private static int Sample(ArraySegment<int> source, DataSizes size, int index, ref bool overRange)
        {
            int counts;
            if (size == DataSizes.ThirtyTwoBit)
            {
                int word = source.Array[source.Offset + index / 2];
                counts = (short)(((index & 1) == 0) ? (word & 0xFFFF) : ((word >> 16) & 0xFFFF));
            }
            else
            {
                counts = (short)(source.Array[source.Offset + index] & 0xFFFF);
            }
            if (counts >= 32767 || counts <= -32768)
                overRange = true;
            return counts;
        }
    }
}
