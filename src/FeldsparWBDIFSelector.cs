/*
 * Builds the construction list that maps each board's latch suffix to a logical-hardware suffix.
 * One primary board is placed first with suffix 0, and the rest are numbered from 1. A board
 * counts as primary when byte 0 of its ID EEPROM latch is 'P'.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Agilent.Physics;

namespace HADS
{
    public class FeldsparWBDIFSelector : ICustomConstructionPolicy
    {
        public FeldsparWBDIFSelector(string idEeprom)
        {
            m_BoardNameRegex = new Regex("^(?<prefix>\\w+)_(?<suffix>\\w+)");
            m_IdEepromName = idEeprom;
        }

        /// <summary>
        /// suffixList holds indices into boards. With a single index, the result is fixed at board
        /// 0 with suffixes "0", without reading boards or the EEPROM. Names that do not match
        /// prefix_suffix are dropped. Example: boards A_0 and A_1 with A_1 primary give A_1 as 0
        /// first, then A_0 as 1.
        /// </summary>
        public List<Agilent.Physics.CustomConstructionInfo> GetSuffixes(List<string> boards, int[] suffixList)
        {
            List<Agilent.Physics.CustomConstructionInfo> customConstructionInfoList = new List<Agilent.Physics.CustomConstructionInfo>();

            int lhwOSuffixCounter = 1;
            if (suffixList.Length == 1)
            {
                Agilent.Physics.CustomConstructionInfo info;
                info.BoardIndex = 0;
                info.LatchSuffix = "0";
                info.LHWOSuffix = "0";
                customConstructionInfoList.Add(info);
            }
            else
            {
                bool firstElement = false;

                // separate in two groups
                foreach (int i in suffixList)
                {
                    string boardName = boards[i];
                    Agilent.Physics.CustomConstructionInfo info;
                    Match m  = m_BoardNameRegex.Match(boardName);
                    if (m.Success)
                    {
                        info.BoardIndex = i;
                        info.LatchSuffix = m.Groups["suffix"].Value;
                        // Only the first primary takes 0; a later primary is numbered like a
                        // secondary.
                        if (IsPrimary(m.Groups["suffix"].Value) && firstElement==false)
                        {
                            info.LHWOSuffix = "0";
                            customConstructionInfoList.Insert(0, info);
                            firstElement = true;
                        }
                        else
                        {
                            info.LHWOSuffix = lhwOSuffixCounter.ToString();
                            customConstructionInfoList.Add(info);
                            lhwOSuffixCounter++;
                        }
                    }
                }

                /* some hadses don't have any dif option, this modification makes LHWO backwards compatibility */
                if (firstElement == false && customConstructionInfoList.Count > 0)
                {
                    Agilent.Physics.CustomConstructionInfo info;
                    // CustomConstructionInfo is a struct, so this is a copy; it has to be removed
                    // and reinserted for the new suffix to reach the list.
                    info = customConstructionInfoList[customConstructionInfoList.Count - 1];
                    info.LHWOSuffix = "0";
                    customConstructionInfoList.RemoveAt(customConstructionInfoList.Count - 1);
                    customConstructionInfoList.Insert(0, info);
                }
            }
            return customConstructionInfoList;
        }

        private bool IsPrimary(string suffix)
        {
            ManagedEepromLatch eeprom = new ManagedEepromLatch(m_IdEepromName, HardwareManagerWrapper.GetEepromLatch(m_IdEepromName + "_" + suffix));
            // An unbound latch counts as not primary.
            if (eeprom.Bound)
            {
                byte[] data = new byte[eeprom.NumberOfBytes];
                eeprom.Get(data.Length, data);
                if (data[0] == Convert.ToByte('P')) return true;
            }
            return false;
        }

        private Regex m_BoardNameRegex;
        private string m_IdEepromName;
    }
}
