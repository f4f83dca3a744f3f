/*
 * Mutable result of a capture playback read: the number of samples read, starting at 0, and an
 * over-range flag, starting false.
 */
namespace HADS.SigAcq
{
    public class CapturePlaybackResults
    {
        long m_SamplesRead;
        bool m_OverRange;

        public CapturePlaybackResults()
        {
            m_SamplesRead = 0;
            m_OverRange = false;
        }

        public long SamplesRead 
        {
            get { return m_SamplesRead; }
            set { m_SamplesRead = value; }
        }

        public bool OverRange
        {
            get { return m_OverRange; }
            set { m_OverRange = value; }
        }
    }
}
