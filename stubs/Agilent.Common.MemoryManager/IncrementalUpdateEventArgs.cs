// Stand-in for the memory manager's incremental-update notice (outside HADS): which DMA interrupt
// it is, how many new buckets it brought and the buffer they are in.
using System;

namespace Agilent.Common.MemoryManager
{
    public class IncrementalUpdateEventArgs : EventArgs
    {
        public IncrementalUpdateEventArgs(int incDataSegment, int newIncrementalBuckets, ArraySegmentEx<int> buffer)
        {
            IncDataSegment = incDataSegment;
            NewIncrementalBuckets = newIncrementalBuckets;
            Buffer = buffer;
        }

        public int IncDataSegment { get; private set; }

        public int NewIncrementalBuckets { get; private set; }

        public ArraySegmentEx<int> Buffer { get; private set; }
    }
}
