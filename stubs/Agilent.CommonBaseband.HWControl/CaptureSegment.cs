// Stand-in for the receiver API's capture memory segment (outside HADS): a run of the receiver's
// capture memory, in words from its start, of the memory kind it was taken from.
using HADS.SigAcq;

namespace Agilent.CommonBaseband.HWControl
{
    public class CaptureSegment
    {
        public CaptureSegment(long offset, uint length, CaptureMemoryType type)
        {
            Offset = offset;
            Length = length;
            Type = type;
        }

        public long Offset { get; private set; }

        public uint Length { get; private set; }

        public CaptureMemoryType Type { get; private set; }
    }
}
