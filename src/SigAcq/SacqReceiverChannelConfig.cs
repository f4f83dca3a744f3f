using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.BBIQ;

namespace HADS.SigAcq
{
    /// <summary>
    /// Settings of one receiver channel for an acquisition: the data input it takes, its output
    /// sample rate and centre frequency, the block it captures (samples per block and blocks), the
    /// channel filter, the output data type, deep capture with its bit packing, and the gain
    /// compensation the read data is multiplied by; also the input filter ahead of the channel
    /// filter, the accumulation of the channel (mode, blocks accumulated and the trigger period
    /// between them, in samples) and the auxiliary mux connection the channel's data is sent out on.
    /// </summary>
    public class SacqReceiverChannelConfig
    {
        private InputModeEnum m_ChannelDataInput = InputModeEnum.Combine;
        private double m_SampleRate;
        private int m_BlockSize;
        private int m_BlocksPerCapture = 1;
        private double m_CenterFrequency;
        private double m_ChannelFilterAlpha;
        private double m_ChannelFilterBandwidth;
        private ChannelFilterShapeEnum m_ChannelFilterShape = ChannelFilterShapeEnum.None;
        private int m_ChannelFilterTapCount;
        private Filter.FilterModes m_ChannelFilterMode = Filter.FilterModes.NoDecimation;
        private double m_ChannelFilterDelay;
        private double[] m_ChannelFilterTaps;
        private OutputDataTypeEnum m_OutputDataType = OutputDataTypeEnum.ComplexIQ;
        private bool m_DeepCapture;
        private CaptureBitPackingEnum m_BitPacking;
        private double m_GainCompensation = 1.0;

        public ChannelFilterShapeEnum InputFilterShape { get; set; }

        public double InputFilterAlpha { get; set; }

        /// <summary>Input filter bandwidth as a fraction of the input sample rate.</summary>
        public double InputFilterBandwidth { get; set; }

        /// <summary>Delay of a user input filter in taps.</summary>
        public double InputFilterDelay { get; set; }

        public int InputFilterTapCount { get; set; }

        public double[] InputFilterTaps { get; set; }

        public AccumulationModes AccumulationMode { get; set; }

        /// <summary>Blocks accumulated into one result.</summary>
        public int AccumulationCount { get; set; }

        /// <summary>Seconds from the trigger of one accumulated capture to the next.</summary>
        public double AccumulationPeriod { get; set; }

        public AuxiliaryMuxConnections AuxiliaryMuxConnection { get; set; }

        public InputModeEnum ChannelDataInput
        {
            get { return m_ChannelDataInput; }
            set { m_ChannelDataInput = value; }
        }

        /// <summary>Output sample rate in samples per second.</summary>
        public double SampleRate
        {
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }

        /// <summary>Samples of one block.</summary>
        public int BlockSize
        {
            get { return m_BlockSize; }
            set { m_BlockSize = value; }
        }

        public int BlocksPerCapture
        {
            get { return m_BlocksPerCapture; }
            set { m_BlocksPerCapture = value; }
        }

        public double CenterFrequency
        {
            get { return m_CenterFrequency; }
            set { m_CenterFrequency = value; }
        }

        public double ChannelFilterAlpha
        {
            get { return m_ChannelFilterAlpha; }
            set { m_ChannelFilterAlpha = value; }
        }

        /// <summary>Filter bandwidth as a fraction of the sample rate.</summary>
        public double ChannelFilterBandwidth
        {
            get { return m_ChannelFilterBandwidth; }
            set { m_ChannelFilterBandwidth = value; }
        }

        public ChannelFilterShapeEnum ChannelFilterShape
        {
            get { return m_ChannelFilterShape; }
            set { m_ChannelFilterShape = value; }
        }

        public int ChannelFilterTapCount
        {
            get { return m_ChannelFilterTapCount; }
            set { m_ChannelFilterTapCount = value; }
        }

        public Filter.FilterModes ChannelFilterMode
        {
            get { return m_ChannelFilterMode; }
            set { m_ChannelFilterMode = value; }
        }

        /// <summary>Delay of a custom filter in taps.</summary>
        public double ChannelFilterDelay
        {
            get { return m_ChannelFilterDelay; }
            set { m_ChannelFilterDelay = value; }
        }

        /// <summary>Taps of a custom filter.</summary>
        public double[] ChannelFilterTaps
        {
            get { return m_ChannelFilterTaps; }
            set { m_ChannelFilterTaps = value; }
        }

        public OutputDataTypeEnum OutputDataType
        {
            get { return m_OutputDataType; }
            set { m_OutputDataType = value; }
        }

        /// <summary>True keeps the capture in memory until it is read.</summary>
        public bool DeepCapture
        {
            get { return m_DeepCapture; }
            set { m_DeepCapture = value; }
        }

        public CaptureBitPackingEnum BitPacking
        {
            get { return m_BitPacking; }
            set { m_BitPacking = value; }
        }

        /// <summary>Linear factor the read data is multiplied by.</summary>
        public double GainCompensation
        {
            get { return m_GainCompensation; }
            set { m_GainCompensation = value; }
        }
    }
}
