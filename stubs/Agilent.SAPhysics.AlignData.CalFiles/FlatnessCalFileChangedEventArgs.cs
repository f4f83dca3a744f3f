// Stand-in for the alignment-data library's change notice of the RF flatness table (outside
// framework, not part of HADS).
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class FlatnessCalFileChangedEventArgs : EventArgs
    {
    }
}
