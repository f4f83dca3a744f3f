// Stand-in for the alignment-data library's change notice of string tables (outside framework).
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class StringValueCalFileChangedEventArgs : EventArgs
    {
        public StringValueCalFileChangedEventArgs(int index, string value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; private set; }
        public string Value { get; private set; }
    }
}
