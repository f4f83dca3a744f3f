using System;

namespace HADS
{
    /// <summary>
    /// One frequency of an LO segment (its start or stop, overall or of data taking), bound to the
    /// segment it belongs to so derived kinds can read the segment's settings.
    /// The frequency is kept as the tuned (RF) frequency; the LO and fractional-N frequencies
    /// follow from the segment's IF and harmonics: on LO harmonic n the RF is n * LO - IF, and on
    /// a negative (reversed) harmonic |n| * LO + IF. The fractional-N synthesizer runs at the LO
    /// frequency divided by the VCO harmonic.
    /// </summary>
    public class LOFreqInfo : ICloneable
    {
        protected LODataAcqSegment m_loSegment;
        protected double m_Freq;

        public LOFreqInfo(LODataAcqSegment loSegment)
        {
            m_loSegment = loSegment;
        }

        /// <summary>Frequency (Hz) the segment is tuned to at this point.</summary>
        public virtual double Freq
        {
            get { return m_Freq; }
            set { m_Freq = value; }
        }

        /// <summary>LO frequency (Hz) at this point: (RF + IF) / n, or (RF - IF) / |n| on a reversed harmonic.</summary>
        public virtual double LOFreq
        {
            get
            {
                int n = m_loSegment.LOHarmonic;
                return (Freq + Math.Sign(n) * m_loSegment.IFFreq) / Math.Abs(n);
            }
            set
            {
                int n = m_loSegment.LOHarmonic;
                Freq = value * Math.Abs(n) - Math.Sign(n) * m_loSegment.IFFreq;
            }
        }

        /// <summary>Frequency (Hz) of the fractional-N synthesizer: the LO frequency over the VCO harmonic.</summary>
        public virtual double FracNFreq
        {
            get { return LOFreq / m_loSegment.VCOHarmonic; }
            set { LOFreq = value * m_loSegment.VCOHarmonic; }
        }

        /// <summary>Moves the point down to the nearest whole N (fractional-N frequency a multiple of the segment's reference).</summary>
        public void NFFloor()
        {
            double refFreq = m_loSegment.RefFreq;
            FracNFreq = Math.Floor(FracNFreq / refFreq) * refFreq;
        }

        /// <summary>Moves the point up to the nearest whole N.</summary>
        public void NFCeiling()
        {
            double refFreq = m_loSegment.RefFreq;
            FracNFreq = Math.Ceiling(FracNFreq / refFreq) * refFreq;
        }

        /// <summary>A copy bound to the same segment.</summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>A copy bound to another segment (the copy of a cloned segment).</summary>
        internal LOFreqInfo CloneFor(LODataAcqSegment loSegment)
        {
            LOFreqInfo copy = (LOFreqInfo)Clone();
            copy.m_loSegment = loSegment;
            return copy;
        }
    }
}
