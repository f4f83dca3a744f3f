// Stand-in for the alignment-data library's change notice of the preselector flatness table
// (outside framework, not part of HADS).
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class DoublyFlatnessCalFileChangedEventArgs : EventArgs
    {
        public DoublyFlatnessCalFileChangedEventArgs(DoublyFlatnessCalRow value)
        {
            Value = value;
        }

        public DoublyFlatnessCalRow Value { get; private set; }
    }
}
