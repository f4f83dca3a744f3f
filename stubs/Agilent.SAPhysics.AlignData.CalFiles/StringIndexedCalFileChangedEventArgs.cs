// Stand-in for the alignment-data library's change notice of name-keyed tables (outside framework).
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class StringIndexedCalFileChangedEventArgs : EventArgs
    {
        public StringIndexedCalFileChangedEventArgs(string index, double value)
        {
            Index = index;
            Value = value;
        }

        public string Index { get; private set; }
        public double Value { get; private set; }
    }
}
