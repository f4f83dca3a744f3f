/*
 * Describes one inclusive span of capture slices, either spectrogram or PvT. CompareTo orders
 * spans so they can key a sorted list: spectrum before PvT, then by first slice, then by last
 * slice.
 */
using System;

namespace HADS.SigAcq
{
    public class RtsaCaptureRange : IComparable<RtsaCaptureRange>
    {
        private long m_First;
        private long m_Last;
        private bool m_IsSpectrum;

        /// <summary>
        /// Last is first plus count minus one, e.g. first 10 with 5 slices gives 10 to 14.
        /// </summary>
        public RtsaCaptureRange(RtsaCaptureInfo info, bool useSpectrum)
        {
            m_IsSpectrum = useSpectrum;
            if (m_IsSpectrum)
            {
                m_First = info.FirstSpectrogramSlice;
                m_Last = info.FirstSpectrogramSlice + info.NumSpectrogramSlices - 1;
            }
            else
            {
                m_First = info.FirstPvTSlice;
                m_Last = info.FirstPvTSlice + info.NumPvTSlices - 1;
            }
        }

        public RtsaCaptureRange(uint first, uint last, bool useSpectrum)
        {
            m_First = first;
            m_Last = last;
            m_IsSpectrum = useSpectrum;
        }

        public long FirstSlice
        {
            get { return m_First; }
        }

        public long LastSlice
        {
            get { return m_Last; }
        }

        /// <summary>
        /// The bounds are replaced without checks. Because they feed CompareTo, trimming a range
        /// that is already a sorted-list key leaves that list out of order.
        /// </summary>
        public void Trim(long newFirst, long newLast)
        {
            m_First = newFirst;
            m_Last = newLast;
        }

        public bool IsSpectrum
        {
            get { return m_IsSpectrum; }
        }

        #region IComparable<RtsaCaptureRange> Members

        /// <summary>
        /// Returns 0 only when both bounds and the kind match, which a SortedList treats as a
        /// duplicate key. For example, spectrum 10..20 against spectrum 10..25 gives -1, and PvT
        /// 0..5 against spectrum 100..200 gives 1.
        /// </summary>
        public int CompareTo(RtsaCaptureRange other)
        {
            int retVal = 0;
            
            if (m_First == other.m_First && m_Last == other.m_Last && m_IsSpectrum == other.m_IsSpectrum)
            {
                retVal = 0;
            }
            else if (m_IsSpectrum && !other.m_IsSpectrum)
            {
                return -1;
            }
            else if (!m_IsSpectrum && other.m_IsSpectrum)
            {
                return 1;
            }
            else if (m_First < other.m_First)
            {
                return -1;
            }
            else if (m_First > other.m_First)
            {
                return 1;
            }
            else if (m_Last < other.m_Last)
            {
                return -1;
            }
            else
            {
                return 1;
            }
            
            return retVal;
        }

        #endregion
    }
}
