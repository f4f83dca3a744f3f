/*
 * Holds one run [Start, End) of window offsets from RtsaCaptureSectionIterator, the absolute slice
 * where it begins, and the capture info covering it. IsNull marks a padding run that no capture
 * covers.
 */
namespace HADS.SigAcq
{
    public class RtsaCaptureSection
    {
        private long m_Start;
        private long m_End;
        private long m_Slice;
        private RtsaCaptureInfo m_Info;

        public RtsaCaptureSection(long startIn, long endIn, long sliceIn, RtsaCaptureInfo infoIn)
        {
            m_Start = startIn;
            m_End = endIn;
            m_Slice = sliceIn;
            m_Info = infoIn;
        }

        public long Start { get { return m_Start; } }
        public long End { get { return m_End; } }
        public long Slice { get { return m_Slice; } }
        public RtsaCaptureInfo Info { get { return m_Info; } }
        public bool IsNull { get { return m_Info == null; } }
    }
}
