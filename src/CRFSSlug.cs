using System;
using System.Collections;

namespace HADS
{
    /// <summary>
    /// The CRFS signal-source board (the "slug") as the source finder sees it: its identity is the
    /// header of the board EEPROM whose hardware ID starts with the source's "0056" prefix, the
    /// same header the CRFS calibrator reads.
    /// </summary>
    public class CRFSSlug : LogicalMeasHW
    {
        public override void Bind(HardwareManager hwMgr)
        {
        }

        /// <summary>
        /// The source board's EEPROM header; a header with empty strings when no source board is
        /// installed.
        /// </summary>
        public ManagedEepromHeader SourceHeaderInfo
        {
            get
            {
                ArrayList headers = HardwareManagerWrapper.GetEepromHeaders();
                for (int i = 0; i < headers.Count; i++)
                {
                    ManagedEepromHeader header = (ManagedEepromHeader)headers[i];
                    if (String.Compare(header.HardwareIdString, 0, "0056.00", 0, 4, StringComparison.CurrentCulture) == 0)
                        return header;
                }
                return new ManagedEepromHeader("", "", "");
            }
        }
    }
}
