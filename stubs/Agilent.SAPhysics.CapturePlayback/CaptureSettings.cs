// Stand-in for the capture/playback library's settings of one stored capture (outside HADS). The
// read settings of HADS only carry it to the receiver. For each receiver channel it keeps how the
// capture packed its samples (Pack: 1 sample per word, 2 when two 16-bit samples share a word)
// and the points captured.
namespace Agilent.SAPhysics.CapturePlayback
{
    public class CaptureSettings
    {
        public class ChannelSettings
        {
            public int Pack { get; set; }

            public int Points { get; set; }
        }

        private ChannelSettings[] m_Channel = new ChannelSettings[0];

        public CaptureSettings()
        {
        }

        public CaptureSettings(int channels)
        {
            m_Channel = new ChannelSettings[channels];
            for (int i = 0; i < channels; i++)
                m_Channel[i] = new ChannelSettings();
        }

        public ChannelSettings[] Channel
        {
            get { return m_Channel; }
        }
    }
}
