// Stand-in for the alignment-data library's change notice of the DDS spur table (outside
// framework, not part of HADS).
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class DDSLOSpurDataChangedEventArgs : EventArgs
    {
        public DDSLOSpurDataChangedEventArgs(int index, DDSStandardSpurDataCalRow value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; private set; }
        public DDSStandardSpurDataCalRow Value { get; private set; }
    }
}
