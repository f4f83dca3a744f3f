// Stand-in for the alignment-data library's change notice of a synthesizer internal-factors table
// (outside framework, not part of HADS).
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class SynthCalFileChangedEventArgs : EventArgs
    {
        public SynthCalFileChangedEventArgs(int index, SynthCalRow value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; private set; }
        public SynthCalRow Value { get; private set; }
    }
}
