// Stand-in for one channel of the receiver API's FPGA receiver (outside HADS), as a plain simulated
// device: it keeps its sample rate and the settings of its input and channel filters.
namespace Agilent.CommonBaseband.HWControl
{
    public class ReceiverChannel
    {
        private readonly double m_InputSampleRate;
        private readonly Filter m_ChannelFilter = new Filter();
        private readonly Filter m_InputFilter = new Filter();

        /// <summary>The channel starts at its input sample rate.</summary>
        public ReceiverChannel(double inputSampleRate)
        {
            m_InputSampleRate = inputSampleRate;
            SampleRate = inputSampleRate;
        }

        /// <summary>Rate of the samples that enter the channel, in samples per second.</summary>
        public double InputSampleRate
        {
            get { return m_InputSampleRate; }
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
    }
}
