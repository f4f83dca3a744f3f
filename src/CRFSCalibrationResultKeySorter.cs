using System;
using System.Collections;

namespace HADS
{
    /// <summary>
    /// Orders the keys of the calibration cache from the least recently used result to the most
    /// recently used one, so the front of the order is what the cache drops first. Keys whose
    /// results were used at the same moment are ordered by their state, so two keys never compare
    /// equal.
    /// </summary>
    public class CRFSCalibrationResultKeySorter : IComparer
    {
        private readonly Hashtable m_Cache;

        public CRFSCalibrationResultKeySorter(Hashtable cache)
        {
            m_Cache = cache;
        }

        public int Compare(object x, object y)
        {
            int order = LastAccess(x).CompareTo(LastAccess(y));
            if (order != 0)
                return order;
            return string.CompareOrdinal(x.ToString(), y.ToString());
        }

        private DateTime LastAccess(object key)
        {
            CRFSCalibrationResult result = m_Cache[key] as CRFSCalibrationResult;
            return result == null ? DateTime.MinValue : result.LastAccess;
        }
    }
}
