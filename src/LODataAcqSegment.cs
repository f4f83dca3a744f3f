using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// One segment of the first LO's sweep: how it moves (swept, stepped, tuned), the part of it
    /// data is taken over, and the times around it. Each kind of synthesizer derives its own
    /// segment that works out its hardware settings; the other swept hardware reads these values
    /// to follow the LO.
    /// </summary>
    public class LODataAcqSegment
    {
        protected LOSweepMode m_SweepMode;
        protected LOFreqInfo m_DataAcqStart;
        protected LOFreqInfo m_DataAcqStop;
        protected double m_DataAcqSweepTime;
        protected double m_MaximumSweepRate;
        protected double m_PreSweepTime;
        protected LOMode m_LOMode;

        public LODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode)
        {
            m_LOMode = loMode;
            m_DataAcqStart = new LOFreqInfo(this);
            m_DataAcqStop = new LOFreqInfo(this);
            m_MaximumSweepRate = double.MaxValue;
        }

        /// <summary>How the LO moves in this segment.</summary>
        public LOSweepMode SweepMode
        {
            get { return m_SweepMode; }
            set { m_SweepMode = value; }
        }

        /// <summary>What the segment is for (data taking, transition, retrace...).</summary>
        public SegmentType SegmentType { get; set; }

        /// <summary>LO mode the segment was made for.</summary>
        public LOMode LOMode
        {
            get { return m_LOMode; }
            set { m_LOMode = value; }
        }

        /// <summary>Where data taking starts.</summary>
        public LOFreqInfo DataAcqStart
        {
            get { return m_DataAcqStart; }
        }

        /// <summary>Where data taking stops.</summary>
        public LOFreqInfo DataAcqStop
        {
            get { return m_DataAcqStop; }
        }

        /// <summary>Time (s) data taking lasts.</summary>
        public double DataAcqSweepTime
        {
            get { return m_DataAcqSweepTime; }
            set { m_DataAcqSweepTime = value; }
        }

        /// <summary>Time (s) the LO sweeps before data taking starts.</summary>
        public double PreSweepTime
        {
            get { return m_PreSweepTime; }
            set { m_PreSweepTime = value; }
        }

        /// <summary>Fastest rate (Hz/s) the LO can sweep this segment at; unlimited until set.</summary>
        public double MaximumSweepRate
        {
            get { return m_MaximumSweepRate; }
            set { m_MaximumSweepRate = value; }
        }

        /// <summary>Whether the segment is one of a hardware-accelerated list sweep.</summary>
        public bool HwAccListSweep { get; set; }

        /// <summary>Harmonic (RF) band the segment is in.</summary>
        public int RFBand { get; set; }

        /// <summary>Whether the tracking generator follows this segment.</summary>
        public bool TGState { get; set; }

        /// <summary>Whether the RF preselector steps through this segment rather than sweeping.</summary>
        public bool RFPreselStepMode { get; set; }
    }
}
