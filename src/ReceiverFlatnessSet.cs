/*
 * Holds flatness and phase correction data for two channels, each channel stored as a list of
 * double arrays. It offers deep copy, in-place copy, reference sharing and exact comparison. Index
 * 0 and 1 of both array fields are the two channels, and Clone, Copy, Set and Equals each loop
 * over exactly those two. Clone and Copy duplicate array contents, whereas Set takes the other
 * set's array references, so later edits through either set show in both.
 */
namespace HADS
{
    using System;
    using System.Collections.Generic;

    public class ReceiverFlatnessSet : ICloneable
    {
        /// <summary>
        /// The outer index is the channel; each list entry is one correction array, and entry
        /// counts and lengths may differ between channels.
        /// </summary>
        private List<double[]>[] m_FlatnessData;
        private List<double[]>[] m_PhaseData;
        public ReceiverFlatnessSet()
        {
            m_FlatnessData = new List<double[]>[] { new List<double[]>(), new List<double[]>() };
            m_FlatnessData[0] = new List<double[]>();
            m_FlatnessData[1] = new List<double[]>();

            m_PhaseData = new List<double[]>[] { new List<double[]>(), new List<double[]>() };
            m_PhaseData[0] = new List<double[]>();
            m_PhaseData[1] = new List<double[]>();
        }

        /// <summary>
        /// Returns the live outer array, so callers edit the stored lists directly.
        /// </summary>
        public List<double[]>[] FlatnessData
        {
            get { return m_FlatnessData; }
        }

        public List<double[]>[] PhaseData
        {
            get { return m_PhaseData; }
        }

        #region Manipulationg Members

        /// <summary>
        /// Deep copy: each array is cloned, so the result shares no arrays with this set.
        /// </summary>
        public Object Clone()
        {
            ReceiverFlatnessSet resultCopy = new ReceiverFlatnessSet();
            for (int i = 0; i < 2; ++i)
            {
                foreach (double[] re in m_FlatnessData[i])
                {
                    resultCopy.m_FlatnessData[i].Add((double[])re.Clone());
                }

                foreach (double[] re in m_PhaseData[i])
                {
                    resultCopy.m_PhaseData[i].Add((double[])re.Clone());
                }
            }


            return resultCopy;
        }

        #endregion Manipulationg Members

        #region Comparison Members

        /// <summary>
        /// Writes this set into the argument. When a channel's list counts and every array length
        /// already match, values go into the argument's existing arrays, so anyone holding those
        /// arrays sees the new values. Otherwise the argument's list is cleared and refilled with
        /// clones.
        /// </summary>
        public void Copy(ReceiverFlatnessSet copy)
        {
            for (int i = 0; i < 2; ++i)
            {
                // Count equality is checked first because SameLengths indexes the second list by
                // the first list's count.
                if (m_FlatnessData[i].Count == copy.m_FlatnessData[i].Count && SameLengths(m_FlatnessData[i], copy.m_FlatnessData[i]))
                {
                    List<double[]>.Enumerator stepCorrectionEnumStart = m_FlatnessData[i].GetEnumerator();
                    List<double[]>.Enumerator stepCorrectionEnumCopy = copy.m_FlatnessData[i].GetEnumerator();
                    while (stepCorrectionEnumStart.MoveNext() && stepCorrectionEnumCopy.MoveNext())
                    {
                        double[] sn = stepCorrectionEnumStart.Current;
                        double[] cp = stepCorrectionEnumCopy.Current;
                        sn.CopyTo(cp, 0);
                    }
                }
                else
                {
                    copy.m_FlatnessData[i].Clear();
                    foreach (double[] sflat in m_FlatnessData[i])
                    {
                        copy.m_FlatnessData[i].Add((double[])sflat.Clone());
                    }
                }

                {
                    {
                        {
                            {
                                if (m_PhaseData[i].Count == copy.m_PhaseData[i].Count && SameLengths(m_PhaseData[i], copy.m_PhaseData[i]))
                                {
                                    List<double[]>.Enumerator stepCorrectionEnumStart = m_PhaseData[i].GetEnumerator();
                                    List<double[]>.Enumerator stepCorrectionEnumCopy = copy.m_PhaseData[i].GetEnumerator();
                                    while (stepCorrectionEnumStart.MoveNext() && stepCorrectionEnumCopy.MoveNext())
                                    {
                                        double[] sn = stepCorrectionEnumStart.Current;
                                        double[] cp = stepCorrectionEnumCopy.Current;
                                        sn.CopyTo(cp, 0);
                                    }
                                }
                                else
                                {
                                    copy.m_PhaseData[i].Clear();
                                    foreach (double[] sflat in m_PhaseData[i])
                                    {
                                        copy.m_PhaseData[i].Add((double[])sflat.Clone());
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares lengths position by position; callers must ensure b has at least as many
        /// entries as a.
        /// </summary>
        private static bool SameLengths(List<double[]> a, List<double[]> b)
        {
            for (int k = 0; k < a.Count; ++k)
            {
                if (a[k].Length != b[k].Length)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces this set's lists with the other set's array references, not copies; a null
        /// argument empties both channels.
        /// </summary>
        public void Set(ReceiverFlatnessSet newSet)
        {
            if (newSet == null)
            {
                for (int i = 0; i < 2; ++i)
                {
                    m_FlatnessData[i].Clear();
                    m_PhaseData[i].Clear();
                }
                return;
            }
            for (int i = 0; i < 2; ++i)
            {
                m_FlatnessData[i].Clear();
                m_PhaseData[i].Clear();

                foreach (double[] sflat in newSet.m_FlatnessData[i])
                {
                    m_FlatnessData[i].Add(sflat);
                }

                foreach (double[] sflat in newSet.m_PhaseData[i])
                {
                    m_PhaseData[i].Add(sflat);
                }
            }

        }

        /// <summary>
        /// An overload taking this type, not an override of object.Equals, so hashing and
        /// object-typed comparisons are unaffected. Sets match only when every channel has the same
        /// entry counts, array lengths and values. Values are compared with !=, so an array
        /// containing NaN never matches, even itself.
        /// </summary>
        public bool Equals(ReceiverFlatnessSet newSet)
        {

            if (newSet == null)
            {
                return false;
            }

            for (int i = 0; i < 2; ++i)
            {
                // Counts are checked first so the paired walk below cannot stop early on the
                // shorter list.
                if (m_FlatnessData[i].Count != newSet.m_FlatnessData[i].Count)
                {
                    return false;
                }

                List<double[]>.Enumerator stepCorrectionEnumStart = m_FlatnessData[i].GetEnumerator();
                List<double[]>.Enumerator stepCorrectionEnumCopy = newSet.m_FlatnessData[i].GetEnumerator();
                while (stepCorrectionEnumStart.MoveNext() && stepCorrectionEnumCopy.MoveNext())
                {
                    double[] sn = stepCorrectionEnumStart.Current;
                    double[] cp = stepCorrectionEnumCopy.Current;

                    if (sn.Length != cp.Length)
                    {
                        return false;
                    }

                    for (int y = 0; y < sn.Length; ++y)
                    {
                        if (sn[y] != cp[y])
                        {
                            return false;
                        }
                    }
                }

                if (m_PhaseData[i].Count != newSet.m_PhaseData[i].Count)
                {
                    return false;
                }
                stepCorrectionEnumStart = m_PhaseData[i].GetEnumerator();
                stepCorrectionEnumCopy = newSet.m_PhaseData[i].GetEnumerator();
                while (stepCorrectionEnumStart.MoveNext() && stepCorrectionEnumCopy.MoveNext())
                {
                    double[] sn = stepCorrectionEnumStart.Current;
                    double[] cp = stepCorrectionEnumCopy.Current;

                    if (sn.Length != cp.Length)
                    {
                        return false;
                    }

                    for (int y = 0; y < sn.Length; ++y)
                    {
                        if (sn[y] != cp[y])
                        {
                            return false;
                        }
                    }
                }

            }


            return true;
        }
        #endregion Comparison Members
    }
}
