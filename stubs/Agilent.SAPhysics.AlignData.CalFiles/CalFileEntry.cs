// Stand-in for the alignment-data library's date helper (outside framework, not part of HADS): a
// date kept in a cal file is a double, the OLE automation date (days since 30 Dec 1899).
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public static class CalFileEntry
    {
        public static DateTime CalFileEntryToDateTime(this double entry)
        {
            return DateTime.FromOADate(entry);
        }
    }
}
