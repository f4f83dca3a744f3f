/*
 * Orders logical hardware so that devices reporting themselves as primary sort before the rest,
 * querying each device over its shell channel on every comparison.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.XPath;
using Agilent.Physics;

namespace HADS
{
    public class FeldsparWBDIFComparer: IComparer<LogicalMeasHW>
    {
        /// <summary>
        /// Returns -1 when only the first device is primary, 1 when only the second is, and 0 when
        /// both or neither are. Each call runs the board query twice.
        /// </summary>
        public int Compare(LogicalMeasHW feldspar1, LogicalMeasHW feldspar2)
        {
            bool[] primary = new bool[2];

            primary[0] = IsPrimary(feldspar1);
            primary[1] = IsPrimary(feldspar2);

            if (primary[0] == primary[1]) return 0;
            if (primary[0] == true) return -1;
            return 1;
        }

        private bool IsPrimary(LogicalMeasHW device)
        {
            // An object without a public DeviceName field passes a null name on; a null path
            // counts as not primary.
            string pathName = HardwareManagerWrapper.GetDevicePathName(DeviceName(device), device.Suffix);
            if (pathName != null)
            {
                using (FeldsparWBDIFCommand cmd = new FeldsparWBDIFCommand(pathName))
                {
                    string result = cmd.Execute("/opt/feldspar/bin/boardInfo -c");
                    // Only the exact reply "1" means primary; no reply or any other text counts as
                    // not primary.
                    if (result != null && result.Equals("1")) return true;
                }
            }
            return false;
        }

        private string DeviceName(LogicalMeasHW lhw)
        {
            /* some LogicalHardware selectors don't follow the DifSelector standard implementation */
            FieldInfo field = lhw.GetType().GetField("DeviceName");
            if (field != null) return (string)(field.GetValue(lhw));
            return null;
        }
     }
}
