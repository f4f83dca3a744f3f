// Stand-in for the alignment-data library's change notice of integer tables (outside framework).
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class IntegerCalFileChangedEventArgs : EventArgs
    {
        public IntegerCalFileChangedEventArgs(int index, int value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; private set; }
        public int Value { get; private set; }
    }
}
