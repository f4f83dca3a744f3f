// Stand-in for the alignment-data library's change notice (outside framework, not part of HADS).
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class CalFileChangedEventArgs : EventArgs
    {
        public CalFileChangedEventArgs(int index, double value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; private set; }
        public double Value { get; private set; }
    }
}
