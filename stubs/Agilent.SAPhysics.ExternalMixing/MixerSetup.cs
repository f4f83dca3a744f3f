// Stand-in for the external-mixing library's mixer setup (outside framework, not part of HADS): the
// bands of an external mixer (harmonic, LO doubler, frequency limits) and the IDs of the LO band
// tables built for it. Shadow copies of the harmonic and doubler arrays tell whether they changed
// since the tables were built.
using System;

namespace Agilent.SAPhysics.ExternalMixing
{
    public class MixerSetup
    {
        private const int BandCount = 8;

        protected int m_NumBands;
        protected MixerSelection m_MixerID;
        protected int[] m_Harmonic;
        protected int[] m_HarmonicShadow;
        protected bool[] m_LODoubler;
        protected bool[] m_LODoublerShadow;
        protected double[] m_MinFreq;
        protected double[] m_MaxFreq;
        protected double[] m_CutoffMinFreq;
        protected double[] m_CutoffMaxFreq;
        protected double[] m_LpfMinLoFreq;
        protected double[] m_LpfMaxLoFreq;
        protected double m_ClipMinFreq;
        protected double m_ClipMaxFreq;
        protected Guid m_LOBandID;
        protected Guid m_LOBandSigID;

        public MixerSetup()
        {
            Clear();
        }

        /// <summary>A copy with arrays of its own.</summary>
        public MixerSetup(MixerSetup setup)
        {
            m_NumBands = setup.m_NumBands;
            m_MixerID = setup.m_MixerID;
            m_Harmonic = (int[])setup.m_Harmonic.Clone();
            m_HarmonicShadow = (int[])setup.m_HarmonicShadow.Clone();
            m_LODoubler = (bool[])setup.m_LODoubler.Clone();
            m_LODoublerShadow = (bool[])setup.m_LODoublerShadow.Clone();
            m_MinFreq = (double[])setup.m_MinFreq.Clone();
            m_MaxFreq = (double[])setup.m_MaxFreq.Clone();
            m_CutoffMinFreq = (double[])setup.m_CutoffMinFreq.Clone();
            m_CutoffMaxFreq = (double[])setup.m_CutoffMaxFreq.Clone();
            m_LpfMinLoFreq = (double[])setup.m_LpfMinLoFreq.Clone();
            m_LpfMaxLoFreq = (double[])setup.m_LpfMaxLoFreq.Clone();
            m_ClipMinFreq = setup.m_ClipMinFreq;
            m_ClipMaxFreq = setup.m_ClipMaxFreq;
            m_LOBandID = setup.m_LOBandID;
            m_LOBandSigID = setup.m_LOBandSigID;
        }

        /// <summary>Size of the band arrays.</summary>
        public int MaxBands
        {
            get { return BandCount; }
        }

        /// <summary>Setting the band count makes the built LO band tables stale, so their IDs are cleared.</summary>
        public virtual int NumBands
        {
            get { return m_NumBands; }
            set
            {
                m_NumBands = value;
                m_LOBandID = Guid.Empty;
                m_LOBandSigID = Guid.Empty;
            }
        }

        public virtual MixerSelection MixerID
        {
            get { return m_MixerID; }
            set { m_MixerID = value; }
        }

        public virtual int[] Harmonic
        {
            get { return m_Harmonic; }
            set { m_Harmonic = value; }
        }

        public bool[] LODoubler
        {
            get { return m_LODoubler; }
        }

        public virtual double[] MinFreq
        {
            get { return m_MinFreq; }
            set { m_MinFreq = value; }
        }

        public virtual double[] MaxFreq
        {
            get { return m_MaxFreq; }
            set { m_MaxFreq = value; }
        }

        public virtual double ClipMinFreq
        {
            get { return m_ClipMinFreq; }
            set { m_ClipMinFreq = value; }
        }

        public virtual double ClipMaxFreq
        {
            get { return m_ClipMaxFreq; }
            set { m_ClipMaxFreq = value; }
        }

        public virtual Guid LOBandID
        {
            get { return m_LOBandID; }
            set { m_LOBandID = value; }
        }

        public virtual Guid LOBandSigID
        {
            get { return m_LOBandSigID; }
            set { m_LOBandSigID = value; }
        }

        /// <summary>Bias of the external mixer in volts (the IF mux bias DAC spans -10 V to +10 V).</summary>
        public double MixerBias { get; set; }

        /// <summary>True when a harmonic or LO doubler differs from what the tables were built from.</summary>
        public bool SetupArraysChanged()
        {
            for (int i = 0; i < BandCount; ++i)
            {
                if (m_Harmonic[i] != m_HarmonicShadow[i] || m_LODoubler[i] != m_LODoublerShadow[i])
                    return true;
            }
            return false;
        }

        /// <summary>Back to an undefined mixer with no bands.</summary>
        public void Clear()
        {
            m_NumBands = 0;
            m_MixerID = MixerSelection.Undefined;
            m_Harmonic = new int[BandCount];
            m_HarmonicShadow = new int[BandCount];
            m_LODoubler = new bool[BandCount];
            m_LODoublerShadow = new bool[BandCount];
            m_MinFreq = new double[BandCount];
            m_MaxFreq = new double[BandCount];
            m_CutoffMinFreq = new double[BandCount];
            m_CutoffMaxFreq = new double[BandCount];
            m_LpfMinLoFreq = new double[BandCount];
            m_LpfMaxLoFreq = new double[BandCount];
            m_ClipMinFreq = 0.0;
            m_ClipMaxFreq = 0.0;
            m_LOBandID = Guid.Empty;
            m_LOBandSigID = Guid.Empty;
        }

        /// <summary>Two setups are equal when they describe the same mixer and bands.</summary>
        public override bool Equals(object obj)
        {
            MixerSetup other = obj as MixerSetup;
            if (other == null)
                return false;
            if (m_MixerID != other.m_MixerID || m_NumBands != other.m_NumBands)
                return false;
            for (int i = 0; i < BandCount; ++i)
            {
                if (m_Harmonic[i] != other.m_Harmonic[i] || m_LODoubler[i] != other.m_LODoubler[i] ||
                    m_MinFreq[i] != other.m_MinFreq[i] || m_MaxFreq[i] != other.m_MaxFreq[i] ||
                    m_CutoffMinFreq[i] != other.m_CutoffMinFreq[i] || m_CutoffMaxFreq[i] != other.m_CutoffMaxFreq[i] ||
                    m_LpfMinLoFreq[i] != other.m_LpfMinLoFreq[i] || m_LpfMaxLoFreq[i] != other.m_LpfMaxLoFreq[i])
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return ((int)m_MixerID * 31) ^ m_NumBands;
        }
    }
}
