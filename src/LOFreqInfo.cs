using System;

namespace HADS
{
    /// <summary>
    /// One frequency point of an LO segment (its start, stop or data acquisition edge). It belongs
    /// to the segment, whose settings the LO families use to derive their own frequencies.
    /// </summary>
    public class LOFreqInfo : ICloneable
    {
        protected internal LODataAcqSegment m_loSegment;
        protected double m_Freq;

        public LOFreqInfo(LODataAcqSegment loDataAcqSegment)
        {
            m_loSegment = loDataAcqSegment;
            m_Freq = 0.0;
        }

        /// <summary>Tuned (RF) frequency in Hz.</summary>
        public virtual double Freq
        {
            get { return m_Freq; }
            set { m_Freq = value; }
        }

        /// <summary>A copy that belongs to the same segment.</summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
