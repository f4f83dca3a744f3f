// Stand-in for the receiver API's capture memory manager (outside HADS): the receiver's capture
// memory of the given size (megabytes of 32-bit words) is handed out segment after segment; a
// request the rest of the memory cannot hold throws InvalidOperationException.
using System;
using HADS.SigAcq;

namespace Agilent.CommonBaseband.HWControl
{
    public class CaptureMemory
    {
        private readonly long m_Words;
        private long m_Next;

        public CaptureMemory(int memorySizeMB)
        {
            m_Words = (long)memorySizeMB * 1024 * 1024 / 4;
        }

        /// <summary>Words of memory not yet handed out.</summary>
        public long FreeWords
        {
            get { return m_Words - m_Next; }
        }

        public CaptureSegment Allocate(uint words, CaptureMemoryType type)
        {
            if (words > FreeWords)
                throw new InvalidOperationException("Capture memory exhausted: " + words + " words asked, " + FreeWords + " free");
            CaptureSegment segment = new CaptureSegment(m_Next, words, type);
            m_Next += words;
            return segment;
        }
    }
}
