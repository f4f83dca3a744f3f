using System;

namespace HADS.SigAcq
{
    /// <summary>
    /// Base of the alignments that measure a gain change once and keep it for a while (IF
    /// bandwidth, resolution bandwidth and PAA path switching gains). Each measured value is kept in
    /// a BandwidthInfo, which knows when it was measured and when it runs out.
    /// </summary>
    public abstract class SnapshotAlignment : LogicalMeasHW
    {
        /// <summary>
        /// One cached gain delta and the time it was measured. A new entry starts expired, so the
        /// first request always measures.
        /// </summary>
        public class BandwidthInfo
        {
            private readonly TimeSpan m_ValidFor;
            private DateTime m_Stamp = DateTime.MinValue;
            private double m_Delta;

            /// <param name="validFor">How long a measured delta stays valid after StampTime.</param>
            public BandwidthInfo(TimeSpan validFor)
            {
                m_ValidFor = validFor;
            }

            /// <summary>The measured gain change, in dB.</summary>
            public double Delta
            {
                get { return m_Delta; }
                set { m_Delta = value; }
            }

            /// <summary>True when the delta was never measured, was reset, or is older than its interval.</summary>
            public bool Expired
            {
                get
                {
                    return m_Stamp == DateTime.MinValue || DateTime.Now - m_Stamp > m_ValidFor;
                }
            }

            /// <summary>Marks the delta as measured now.</summary>
            public void StampTime()
            {
                m_Stamp = DateTime.Now;
            }

            /// <summary>Marks the delta as expired, so the next request measures again.</summary>
            public void ResetTime()
            {
                m_Stamp = DateTime.MinValue;
            }
        }
    }
}
