// Stand-in for the alignment-data library's capabilities change notice (outside framework).
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class HwCapabilitiesChangedEventArgs : EventArgs
    {
        public HwCapabilitiesChangedEventArgs(HwCapabilitiesCalFile.HwCapabilitiesRow row)
        {
            Row = row;
        }

        public HwCapabilitiesCalFile.HwCapabilitiesRow Row { get; private set; }
    }
}
