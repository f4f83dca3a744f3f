// Stand-in for the real-time SA library's spectrogram playback buffer (outside HADS): the slices
// of a stored spectrogram played back from memory, as doubles, 1024 values a slice.
namespace Agilent.SAPhysics.RealTimeSA
{
    public class SpectrogramPlaybackBuffer
    {
        private double[] m_SliceData = new double[0];

        public double[] SliceData
        {
            get { return m_SliceData; }
            set { m_SliceData = value; }
        }
    }
}
