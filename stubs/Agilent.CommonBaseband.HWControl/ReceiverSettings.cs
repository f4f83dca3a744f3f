// Stand-in for the receiver API's receiver settings (outside HADS): the settings a receiver holds
// (its options, configuration, digital input, auxiliary mux, calibration filter scaling, real-time
// spectrum settings and two channels with
// their filters and accumulation), apart from the hardware. Copy copies every value setting and the
// custom filter taps of the channels from one set of settings to another, so a receiver's state can
// be saved and put back; Reset puts the defaults of a new set of settings back.
using System.Reflection;

namespace Agilent.CommonBaseband.HWControl
{
    public class ReceiverSettings
    {
        public enum Configurations
        {
            DigitizerAndIqSystem,
            OneChannelIF,
            INormalQnormal
        }

        public enum DigitalInputs
        {
            All,
            Ofdm,
            ADC,
            Rx2500MhzHighRate
        }

        private readonly ReceiverChannel[] m_Channels;
        private readonly RTSA.RTSASettings m_RTSA = new RTSA.RTSASettings();

        /// <summary>Two channels whose inputs run at the given rate.</summary>
        public ReceiverSettings(double inputSampleRate)
        {
            m_Channels = new ReceiverChannel[] { new ReceiverChannel(inputSampleRate), new ReceiverChannel(inputSampleRate) };
        }

        public ReceiverChannel[] Channels
        {
            get { return m_Channels; }
        }

        /// <summary>The real-time spectrum settings.</summary>
        public RTSA.RTSASettings RTSA
        {
            get { return m_RTSA; }
        }

        public Configurations Configuration { get; set; }

        public DigitalInputs DigitalInput { get; set; }

        public ReceiverOptions Options { get; set; }

        /// <summary>Where the auxiliary data mux sends the wideband data.</summary>
        public MuxConnections AuxiliaryMuxConnections { get; set; }

        /// <summary>True scales the calibration filter up to the full coefficient range.</summary>
        public bool CalFilterAutoScaling { get; set; }

        public static void Copy(ReceiverSettings source, ReceiverSettings destination)
        {
            CopyValues(typeof(ReceiverSettings), source, destination);
            for (int i = 0; i < source.m_Channels.Length && i < destination.m_Channels.Length; i++)
            {
                ReceiverChannel from = source.m_Channels[i];
                ReceiverChannel to = destination.m_Channels[i];
                CopyValues(typeof(ReceiverChannel), from, to);
                CopyValues(typeof(Filter), from.InputFilter, to.InputFilter);
                to.InputFilter.SetCustomFilterTaps(from.InputFilter.CustomTaps);
                CopyValues(typeof(Filter), from.ChannelFilter, to.ChannelFilter);
                to.ChannelFilter.SetCustomFilterTaps(from.ChannelFilter.CustomTaps);
                CopyValues(typeof(Accumulation), from.Accumulation, to.Accumulation);
            }
        }

        /// <summary>Back to the settings of a new receiver whose inputs run at the same rate.</summary>
        public void Reset()
        {
            Copy(new ReceiverSettings(m_Channels[0].InputSampleRate), this);
        }

        private static void CopyValues(System.Type type, object source, object destination)
        {
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.PropertyType.IsValueType && p.CanRead && p.CanWrite && p.GetSetMethod() != null
                    && p.GetIndexParameters().Length == 0)
                    p.SetValue(destination, p.GetValue(source, null), null);
            }
        }
    }
}
