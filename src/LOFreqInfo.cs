using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// One frequency of an LO segment (its start or stop, overall or of data taking), bound to the
    /// segment it belongs to so derived kinds can read the segment's settings.
    /// Freq is the frequency the analyzer is tuned to; the mixer equation of the segment turns it
    /// into the LO frequency (LO = (Freq + IF) / N for harmonic N, LO = (Freq - IF) / |N| for a
    /// negative, reverse-mixing harmonic; harmonic 0 mixes like 1), the LO frequency into the VCO
    /// frequency (LO / VCO harmonic) and the VCO frequency is what the FracN synthesizes.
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

        /// <summary>LO frequency (Hz) for Freq, by the mixer equation of the segment.</summary>
        public virtual double LOFreq
        {
            get
            {
                int harmonic = LOHarmonic;
                return (Freq + Math.Sign(harmonic) * m_loSegment.IFFreq) / Math.Abs(harmonic);
            }
            set
            {
                int harmonic = LOHarmonic;
                Freq = value * Math.Abs(harmonic) - Math.Sign(harmonic) * m_loSegment.IFFreq;
            }
        }

        /// <summary>Frequency (Hz) of the VCO that the LO multiplies up.</summary>
        public virtual double VCOFreq
        {
            get { return LOFreq / VCOHarmonic; }
            set { LOFreq = value * VCOHarmonic; }
        }

        /// <summary>Frequency (Hz) the FracN synthesizes: the VCO frequency.</summary>
        public virtual double FracNFreq
        {
            get { return VCOFreq; }
            set { VCOFreq = value; }
        }

        /// <summary>Moves the frequency down onto the integer-N grid of the segment's reference.</summary>
        public void NFFloor()
        {
            double refFreq = m_loSegment.RefFreq;
            FracNFreq = Math.Floor(FracNFreq / refFreq) * refFreq;
        }

        /// <summary>Moves the frequency up onto the integer-N grid of the segment's reference.</summary>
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

        /// <summary>A copy bound to another segment (the segment's own clone).</summary>
        internal LOFreqInfo CloneFor(LODataAcqSegment loSegment)
        {
            LOFreqInfo copy = (LOFreqInfo)Clone();
            copy.m_loSegment = loSegment;
            return copy;
        }

        /// <summary>LO mode of the segment.</summary>
        protected LOMode LOMode
        {
            get { return m_loSegment.LOMode; }
        }

        /// <summary>Harmonic the segment mixes on; 0 (the low band, mixed on the fundamental) counts as 1.</summary>
        private int LOHarmonic
        {
            get { return (0 == m_loSegment.LOHarmonic) ? 1 : m_loSegment.LOHarmonic; }
        }

        /// <summary>VCO multiplication of the segment; 0 counts as 1.</summary>
        private int VCOHarmonic
        {
            get { return (0 == m_loSegment.VCOHarmonic) ? 1 : Math.Abs(m_loSegment.VCOHarmonic); }
        }
    }
}
