using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// One segment of the first LO's sweep: where it starts and stops, the data acquisition window
    /// inside that, its rates and times, the band it mixes in and the tracking generator span.
    /// Each LO family derives its own segment, which works out the hardware settings in Apply.
    /// </summary>
    public abstract class LODataAcqSegment : ICloneable
    {
        /// <summary>The segment type of a sweeping (data acquisition) LO segment.</summary>
        public static class SegmentTypeEnum
        {
            public const HADS.SegmentType SweepingLO = HADS.SegmentType.DataAcq;
        }

        /// <summary>The segment type of a physical (data acquisition) LO segment.</summary>
        public static class DataAcqSegmentType
        {
            public const HADS.SegmentType Physical = HADS.SegmentType.DataAcq;
        }

        protected int m_NBuckets;
        protected double m_IFFreq;
        protected int m_LOHarmonic;
        protected int m_VCOHarmonic;
        protected LOMode m_LOMode;
        protected int m_LOBand;

        protected LOFreqInfo m_Start;
        protected LOFreqInfo m_Stop;
        protected LOFreqInfo m_DataAcqStart;
        protected LOFreqInfo m_DataAcqStop;

        protected double m_SweepRate;
        protected double m_SweepTime;
        protected double m_DataAcqSweepTime;
        protected double m_MaximumSweepRate;

        protected double m_TGStart;
        protected double m_TGStop;
        protected double m_TGSweepTime;

        /// <summary>
        /// A new segment is a data acquisition segment whose four frequency points belong to it;
        /// the LO families replace them with their own kinds.
        /// </summary>
        protected LODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode)
        {
            m_NBuckets = nBuckets;
            m_IFFreq = ifFreq;
            m_LOHarmonic = loHarmonic;
            m_VCOHarmonic = vcoHarmonic;
            m_LOMode = loMode;
            SegmentType = HADS.SegmentType.DataAcq;

            m_Start = new LOFreqInfo(this);
            m_Stop = new LOFreqInfo(this);
            m_DataAcqStart = new LOFreqInfo(this);
            m_DataAcqStop = new LOFreqInfo(this);
        }

        /// <summary>Works out the LO settings of the segment from its frequencies and times.</summary>
        public abstract void Apply();

        /// <summary>
        /// A copy whose frequency points are copies too and belong to the copy.
        /// </summary>
        public virtual object Clone()
        {
            LODataAcqSegment copy = (LODataAcqSegment)MemberwiseClone();
            copy.m_Start = CopyFreq(m_Start, copy);
            copy.m_Stop = CopyFreq(m_Stop, copy);
            copy.m_DataAcqStart = CopyFreq(m_DataAcqStart, copy);
            copy.m_DataAcqStop = CopyFreq(m_DataAcqStop, copy);
            return copy;
        }

        private static LOFreqInfo CopyFreq(LOFreqInfo freq, LODataAcqSegment owner)
        {
            if (freq == null)
                return null;
            LOFreqInfo copy = (LOFreqInfo)freq.Clone();
            copy.m_loSegment = owner;
            return copy;
        }

        public int NBuckets
        {
            get { return m_NBuckets; }
            set { m_NBuckets = value; }
        }

        /// <summary>IF frequency (Hz) the segment mixes to.</summary>
        public double IFFreq
        {
            get { return m_IFFreq; }
        }

        public int LOHarmonic
        {
            get { return m_LOHarmonic; }
            set { m_LOHarmonic = value; }
        }

        public int VCOHarmonic
        {
            get { return m_VCOHarmonic; }
        }

        public LOMode LOMode
        {
            get { return m_LOMode; }
            set { m_LOMode = value; }
        }

        public HADS.SegmentType SegmentType { get; set; }

        /// <summary>RF (mixing) band of the segment.</summary>
        public int RFBand { get; set; }

        /// <summary>LO band, and the index of its band break.</summary>
        public int LOBand
        {
            get { return m_LOBand; }
            set { m_LOBand = value; }
        }

        public int LOBandIndex { get; set; }

        /// <summary>Where the LO starts and stops, including the time before and after the data.</summary>
        public LOFreqInfo Start
        {
            get { return m_Start; }
        }

        public LOFreqInfo Stop
        {
            get { return m_Stop; }
        }

        /// <summary>The data acquisition window inside Start..Stop.</summary>
        public LOFreqInfo DataAcqStart
        {
            get { return m_DataAcqStart; }
        }

        public LOFreqInfo DataAcqStop
        {
            get { return m_DataAcqStop; }
        }

        /// <summary>Sweep rate (Hz/s) and the fastest rate the hardware in the path allows.</summary>
        public double SweepRate
        {
            get { return m_SweepRate; }
            set { m_SweepRate = value; }
        }

        public double MaximumSweepRate
        {
            get { return m_MaximumSweepRate; }
            set { m_MaximumSweepRate = value; }
        }

        /// <summary>Time (s) of the whole segment and of its data acquisition window.</summary>
        public double SweepTime
        {
            get { return m_SweepTime; }
            set { m_SweepTime = value; }
        }

        public double DataAcqSweepTime
        {
            get { return m_DataAcqSweepTime; }
            set { m_DataAcqSweepTime = value; }
        }

        /// <summary>Time (s) the LO sweeps before the data window starts.</summary>
        public double PreSweepTime { get; set; }

        /// <summary>Delay before the sweep starts, in sweep delay counter ticks.</summary>
        public uint SweepDelay { get; set; }

        /// <summary>Resolution bandwidth (Hz) of the acquisition.</summary>
        public double ResBw { get; set; }

        /// <summary>The RF preselector steps rather than sweeps through this segment.</summary>
        public bool RFPreselStepMode { get; set; }

        /// <summary>Hardware-accelerated list sweep.</summary>
        public bool HwAccListSweep { get; set; }

        /// <summary>The tracking generator follows this segment over TGStart..TGStop in TGSweepTime.</summary>
        public bool TGState { get; set; }

        public double TGStart
        {
            get { return m_TGStart; }
        }

        public double TGStop
        {
            get { return m_TGStop; }
        }

        public double TGSweepTime
        {
            get { return m_TGSweepTime; }
        }
    }
}
