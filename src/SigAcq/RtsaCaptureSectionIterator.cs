/*
 * Walks a window of slices, from an absolute start for a given length, and yields consecutive
 * sections. Each section is either backed by the capture whose range covers it or is a one-slice
 * null padding section. The iterator is its own enumerator: each MoveNext searches the list
 * afresh, the only progress state is the offset m_NextStart, and Reset sets it back to 0.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace HADS.SigAcq
{
    public class RtsaCaptureSectionIterator : IEnumerator<RtsaCaptureSection>
    {
        private long m_Start;
        private uint m_Length;
        private int m_Index;
        private long m_NextStart;
        private bool m_IsSpectrum;
        private SortedList<RtsaCaptureRange, RtsaCaptureInfo> m_List;
        private RtsaCaptureSection m_Current;

        public RtsaCaptureSectionIterator(long startIn, uint lengthIn, SortedList<RtsaCaptureRange, RtsaCaptureInfo> listIn, bool isSpectrumIn)
        {
            m_Start = startIn;
            m_Length = lengthIn;
            m_List = listIn;
            m_Index = -1;
            m_NextStart = 0;
            m_Current = null;
            m_IsSpectrum = isSpectrumIn;
        }

        #region IEnumerator<RtsaCaptureSection> Members

        public RtsaCaptureSection Current
        {
            get { return m_Current; }
        }

        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get { return m_Current; }
        }

        public void Reset()
        {
            m_Index = -1;
            m_NextStart = 0;
            m_Current = null;
        }

        #endregion

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            
        }

        #endregion

        public bool MoveNext()
        {
            // Offsets run from 0 up to m_Length; a zero length returns false at once.
            while (m_NextStart < m_Length) //Loop until we either find a Section or run out of slices
            {
                long end1;
                long end2;

                m_Index = -1;
                // The list is scanned in sorted order, so the first covering range of the wanted
                // kind wins, which is the one with the lowest first slice. IndexOfKey finds its
                // position through CompareTo.
                foreach (KeyValuePair<RtsaCaptureRange, RtsaCaptureInfo> item in m_List)
                {
                    if (item.Key.FirstSlice <= (m_Start + m_NextStart) && item.Key.LastSlice >= (m_Start + m_NextStart) && item.Key.IsSpectrum == m_IsSpectrum)
                    {
                        m_Index = m_List.IndexOfKey(item.Key);
                        break;
                    }
                } //foreach

                if (m_Index != -1)
                {
                    // The section ends at the window end or just past the range's last slice,
                    // whichever comes first, expressed as an offset. Start 100, length 50 and a
                    // range 90..119 give section 0..20 at slice 100.
                    end1 = m_Start + m_Length;
                    if (end1 > m_List.Keys[m_Index].LastSlice + 1)
                    {
                        end1 = m_List.Keys[m_Index].LastSlice + 1;
                    }
                    end2 = end1 - m_Start;

                    // Skipping one slice keeps the loop advancing.
                    if (m_NextStart == end2)
                    {
                        m_NextStart++;
                        continue; //Shouldn't be empty sections, but just in case
                    }

                    m_Current = new RtsaCaptureSection(m_NextStart, end2, m_Start + m_NextStart, m_List.Values[m_Index]);
                    m_NextStart = end2;
                    return true;
                }
                else
                {
                    //No range covers this slice, so it's empty and needs to be padding.
                    m_Current = new RtsaCaptureSection(m_NextStart, ++m_NextStart, m_Start + m_NextStart - 1, null);
                    // The padding arguments are evaluated left to right, so at offset 20 the
                    // section spans 20 to 21 at absolute slice m_Start + 20, and m_NextStart has
                    // already moved on.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns this same object, so a foreach over it shares and consumes this iterator's
        /// position.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return this;
        }
    }
}
