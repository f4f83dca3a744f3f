// Stand-in for one channel of the receiver API's FPGA receiver (outside HADS), as a plain simulated
// device: it keeps its sample rates, the settings of its input and channel filters and of its
// accumulation, its data input and output selections and its capture size. Capture memory holds raw ADC words: one 16-bit
// sample per word, or two per word (low half first) when the data sample size is 32 bits.
// ScaleData turns such words into volts (full scale 32768 counts = 1 V, times the gain
// compensation) and flags an over-range when a sample reaches full scale.
// The channel's trigger settings (source, mode, level, slope, hysteresis, holdoff, delay, level
// stable count, whether it waits for an arm command, the frequency mask trigger condition, masks,
// minimum FFT count and card route, and the time qualification) keep what is written, as do its
// continuous and FIFO modes (a continuous capture keeps only its last block in memory); the
// receiver reads the source and the arm setting when it arms the channel.
// So do its free-run sync mode, the capture memory segment it writes to and the hardware scaling
// factor (and whether it is on). The simulated accumulator does not scale its sums, so the
// accumulation scale factor is 1. Several receiver families name the same data selections, sizes
// and trigger sources their own way: the 16- and 32-bit sizes are one setting under each name,
// and a data selection of None is Disabled. Float-sized data is IEEE singles (1.0 at full scale),
// and I/Q data scales into the power of each I/Q pair.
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
            MagnitudeSquared,
            Double,
            Fft2032,
            Magnitude,
            Phase,
            Int16,
            Unknown,
            dataIQ,
            Accumulation,
            Packed
        }

        public enum DataSelection
        {
            Disabled,
            Combined,
            ChannelOne,
            ChannelTwo,
            NoTrigger,
            Flash,
            ADCCapture,
            DDS,
            Unpacked,
            ChannelBAndChannelD,
            None = Disabled
        }

        public enum DataSizes
        {
            SixteenBit,
            ThirtyTwoBit,
            Int16 = SixteenBit,
            Int32 = ThirtyTwoBit,
            Bits16 = SixteenBit,
            Bits32 = ThirtyTwoBit,
            dataSizeFloat
        }

        public enum TriggerSources
        {
            None,
            Internal,
            free_run,
            External,
            SoftwareTrigger,
            channel1_magnitude,
            channel2_magnitude,
            channel1_glitch,
            channel2_glitch,
            FMTMagnitudeTrigger,
            Disabled,
            ProceedOneShot,
            FeldsparTriggerA,
            SystemTrigger,
            SAVideo
        }

        /// <summary>Where the spectrum must be against the masks for the frequency mask trigger to fire.</summary>
        public enum TriggerConditionsForFMT
        {
            None,
            IGamAny,
            IGamUp,
            IGamLow,
            OGamAny,
            OGamUp,
            OGamLow
        }

        public enum TimeQualifiedTriggerModes
        {
            Off,
            TriggerQualificationHighLow,
            TriggerQualificationLowHigh,
            TriggerQualificationInTime,
            TriggerQualificationOutOfTime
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
            ScalingFactor = 1.0;
            AutoDataOutput = true;
            DisplayedAmplitudeBins = 225;
            DisplayedFrequencyBins = 821;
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

        /// <summary>Seconds between the triggers of accumulated captures (0: none).</summary>
        public double TriggerPeriod { get; set; }

        /// <summary>True captures block after block until stopped.</summary>
        public bool ContinuousMode { get; set; }

        /// <summary>True streams the data through the channel's FIFO.</summary>
        public bool FifoMode { get; set; }

        /// <summary>
        /// The layout of one capture: the blocks it holds, the type the data is handed on as, the
        /// samples of a block and the blocks per capture (a capture count of 0 counts as one block).
        /// </summary>
        public void GetDataInfo(out int blockCount, out DataTypes dataType, out int blockSize, out int blocksPerCapture)
        {
            blocksPerCapture = BlocksPerCapture;
            blockCount = Math.Max(1, BlocksPerCapture);
            dataType = OutputDataType;
            blockSize = BlockSize;
        }

        /// <summary>True runs the channel free once the receiver is synchronised.</summary>
        public bool SyncFreeRun { get; set; }

        /// <summary>Capture memory the channel writes its data to.</summary>
        public CaptureSegment CaptureSegment { get; set; }

        /// <summary>True multiplies the channel's data by ScalingFactor in the hardware.</summary>
        public bool ScalingFactorOn { get; set; }

        public double ScalingFactor { get; set; }

        /// <summary>Factor that turns the channel's accumulated sums into power.</summary>
        public double AccumulationScaleFactor
        {
            get { return 1.0; }
        }

        public TriggerModes TriggerMode { get; set; }

        /// <summary>True: the channel waits for the receiver's TriggerArm; false: it arms itself when the receiver starts.</summary>
        public bool TriggerArmRequired { get; set; }

        /// <summary>Trigger level in volts (0..1 of full scale for magnitude sources).</summary>
        public double TriggerLevel { get; set; }

        public TriggerSlopes TriggerSlope { get; set; }

        /// <summary>Hysteresis of the level trigger, 0..1 of full scale.</summary>
        public double TriggerHysteresis { get; set; }

        /// <summary>ADC samples after a trigger during which further triggers are ignored.</summary>
        public uint TriggerHoldoff { get; set; }

        /// <summary>Trigger delay in samples of the channel's sample rate (negative: pre-trigger).</summary>
        public int TriggerDelay { get; set; }

        /// <summary>Samples the trigger condition must hold (negative: glitch mask on the other level).</summary>
        public int TriggerLevelStable { get; set; }

        public TriggerConditionsForFMT TriggerFMTCondition { get; set; }

        /// <summary>True when the mask values differ from those last written.</summary>
        public bool TrigFMTMaskChange { get; set; }

        /// <summary>Upper mask, one amplitude bin per frequency bin (int.MinValue: no mask).</summary>
        public int[] TrigFMTUpperMaskValues { get; set; }

        /// <summary>Lower mask, one amplitude bin per frequency bin (int.MinValue: no mask).</summary>
        public int[] TrigFMTLowerMaskValues { get; set; }

        /// <summary>FFTs the mask trigger waits for before it tests the mask.</summary>
        public int TrigFMTMinFFTCount { get; set; }

        /// <summary>Whether the mask trigger drives (source) or follows (destination) the card-cage trigger.</summary>
        public int TrigFMTCardRoute { get; set; }

        /// <summary>Amplitude bins of the displayed spectrum the mask is drawn on.</summary>
        public int DisplayedAmplitudeBins { get; set; }

        /// <summary>Frequency bins of the displayed spectrum the mask is drawn on.</summary>
        public int DisplayedFrequencyBins { get; set; }

        public TimeQualifiedTriggerModes TimeQualifiedTriggerMode { get; set; }

        private int m_TimeQualifiedValue1;
        private int m_TimeQualifiedValue2;
        private bool m_TimeQualifiedInFFTs;

        /// <summary>First time-qualification count: FFTs when fmt is set, samples otherwise.</summary>
        public void SetTimeQualifiedTriggerValue1(int value, bool fmt)
        {
            m_TimeQualifiedValue1 = value;
            m_TimeQualifiedInFFTs = fmt;
        }

        /// <summary>Second time-qualification count: FFTs when fmt is set, samples otherwise.</summary>
        public void SetTimeQualifiedTriggerValue2(int value, bool fmt)
        {
            m_TimeQualifiedValue2 = value;
            m_TimeQualifiedInFFTs = fmt;
        }

        /// <summary>Samples one capture of the channel holds; in continuous mode memory holds the last block.</summary>
        internal int CaptureSamples
        {
            get { return Math.Max(0, BlockSize) * (ContinuousMode ? 1 : Math.Max(1, BlocksPerCapture)); }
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
            if (type == DataTypes.dataIQ || size == DataSizes.dataSizeFloat)
            {
                ScaleFloatOrIQ(source, destination, type, size, gainCompensation, ref overRange);
                return;
            }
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

        /// <summary>ScaleData into a buffer of double or float.</summary>
        public static void ScaleData<T>(ArraySegment<int> source, ArraySegment<T> destination, DataTypes type,
            DataSizes size, double gainCompensation, ref bool overRange)
        {
            if (typeof(T) == typeof(double))
                ScaleData(source, (ArraySegment<double>)(object)destination, type, size, gainCompensation, ref overRange);
            else if (typeof(T) == typeof(float))
                ScaleData(source, (ArraySegment<float>)(object)destination, type, size, gainCompensation, ref overRange);
            else
                throw new ArgumentException("Data can only be scaled into double or float");
        }

        #region List sequencer

        /// <summary>How the list sequencer's captures are timed.</summary>
        public enum SweepModes
        {
            Sweep
        }

        /// <summary>
        /// Value of one count of the data type: volts per ADC count (full scale 32768 counts = 1 V),
        /// or for magnitude-squared and accumulated power, volts squared per count squared.
        /// </summary>
        public static double GetDataScaleFactor(DataTypes type)
        {
            if (type == DataTypes.Accumulation || type == DataTypes.MagnitudeSquared)
                return 1.0 / (sm_FullScaleCounts * sm_FullScaleCounts);
            return 1.0 / sm_FullScaleCounts;
        }

        /// <summary>
        /// Float words (the dataSizeFloat size) are IEEE singles, 1.0 at full scale; I/Q data
        /// (dataIQ) gives one point per I and Q sample pair: its power I² + Q² in volts squared.
        /// </summary>
        private static void ScaleFloatOrIQ(ArraySegment<int> source, ArraySegment<double> destination, DataTypes type,
            DataSizes size, double gainCompensation, ref bool overRange)
        {
            bool iq = (type == DataTypes.dataIQ);
            int n = Math.Min(destination.Count, iq ? Samples(source, size) / 2 : Samples(source, size));
            for (int i = 0; i < n; i++)
            {
                if (iq)
                {
                    double vi = Scaled(source, size, 2 * i, gainCompensation, ref overRange);
                    double vq = Scaled(source, size, 2 * i + 1, gainCompensation, ref overRange);
                    destination.Array[destination.Offset + i] = vi * vi + vq * vq;
                }
                else
                {
                    destination.Array[destination.Offset + i] = Scaled(source, size, i, gainCompensation, ref overRange);
                }
            }
        }

        private static double Scaled(ArraySegment<int> source, DataSizes size, int index, double gainCompensation, ref bool overRange)
        {
            if (size != DataSizes.dataSizeFloat)
                return Sample(source, size, index, ref overRange) * gainCompensation / sm_FullScaleCounts;
            float value = BitConverter.Int32BitsToSingle(source.Array[source.Offset + index]);
            if (Math.Abs(value) >= 1.0f)
                overRange = true;
            return value * gainCompensation;
        }

        #endregion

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
