using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// One segment of the first LO's sweep: how it moves (swept, stepped, tuned), the part of it
    /// data is taken over, and the times around it. Each kind of synthesizer derives its own
    /// segment that works out its hardware settings; the other swept hardware reads these values
    /// to follow the LO.
    /// The segment runs from Start to Stop in SweepTime; data is taken from DataAcqStart to
    /// DataAcqStop in DataAcqSweepTime. Apply (in the derived kinds) works out the sweep mode,
    /// the full span and the fractional-N increments from the data-taking span.
    /// </summary>
    public class LODataAcqSegment : ICloneable
    {
        protected LOSweepMode m_SweepMode;
        protected LOFreqInfo m_DataAcqStart;
        protected LOFreqInfo m_DataAcqStop;
        protected double m_DataAcqSweepTime;
        protected double m_MaximumSweepRate;
        protected double m_PreSweepTime;
        protected LOMode m_LOMode;

        protected LOFreqInfo m_Start;
        protected LOFreqInfo m_Stop;
        protected int m_NBuckets;
        protected double m_IFFreq;
        protected int m_LOHarmonic;
        protected int m_VCOHarmonic;
        protected double m_SweepTime;
        protected double m_SweepRate;
        protected double m_ActualSweepTime;
        protected decimal m_NFIncrement;
        protected double m_NFStep;
        protected double m_GateBackupNFStep;
        protected int m_StepRateCount;
        protected int m_RefSelect;
        protected ResolutionStatus m_ResolutionStatus;
        /// <summary>Nonzero when the last increment did not fit the hardware (its sign tells the direction).</summary>
        protected long m_IncrementError;

        /// <summary>The post-sweep delay counter counts 100 ns ticks.</summary>
        protected const double PostSweepDelayTick = 100e-9;

        /// <summary>
        /// The increment register holds |increment| * 2^80 over 2^9 in 63 bits, so an increment of
        /// 2^-8 N per reference clock squared or more does not fit.
        /// </summary>
        private static readonly decimal MaxNFIncrement = 1M / 256M;

        public LODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, LOMode loMode)
        {
            m_LOMode = loMode;
            m_NBuckets = nBuckets;
            m_IFFreq = ifFreq;
            m_LOHarmonic = loHarmonic;
            m_VCOHarmonic = vcoHarmonic;
            m_DataAcqStart = new LOFreqInfo(this);
            m_DataAcqStop = new LOFreqInfo(this);
            m_Start = new LOFreqInfo(this);
            m_Stop = new LOFreqInfo(this);
            m_MaximumSweepRate = double.MaxValue;
            m_StepRateCount = 1;
            StepStrobeCount = 1;
            Sync = Sync.IntSweep;
            LOReadyEnable = true;
            ApplyDelayCompensation = true;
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

        /// <summary>Where the LO starts (data-taking start less the pre-sweep).</summary>
        public LOFreqInfo Start
        {
            get { return m_Start; }
        }

        /// <summary>Where the LO stops (data-taking stop plus the post-sweep).</summary>
        public LOFreqInfo Stop
        {
            get { return m_Stop; }
        }

        /// <summary>Buckets data is taken in.</summary>
        public int NBuckets
        {
            get { return m_NBuckets; }
        }

        /// <summary>IF (Hz) the segment is converted to.</summary>
        public double IFFreq
        {
            get { return m_IFFreq; }
        }

        /// <summary>Harmonic of the LO the RF mixes with; negative for reversed mixing.</summary>
        public int LOHarmonic
        {
            get { return m_LOHarmonic; }
        }

        /// <summary>Harmonic of the locked oscillator that makes the LO.</summary>
        public int VCOHarmonic
        {
            get { return m_VCOHarmonic; }
        }

        /// <summary>Time (s) from Start to Stop.</summary>
        public double SweepTime
        {
            get { return m_SweepTime; }
        }

        /// <summary>Time (s) from Start to Stop that the hardware will really take, after the increments are quantized.</summary>
        public double ActualSweepTime
        {
            get { return m_ActualSweepTime; }
        }

        /// <summary>Rate (Hz/s) the segment sweeps at.</summary>
        public double SweepRate
        {
            get { return m_SweepRate; }
            set { m_SweepRate = value; }
        }

        /// <summary>Time (s) the LO keeps sweeping after data taking stops.</summary>
        public double PostSweepTime { get; set; }

        /// <summary>Extra time (s) the sweep is extended by past the post-sweep.</summary>
        public double ExtendSweepTime { get; set; }

        /// <summary>Fractional-N increment per reference clock squared.</summary>
        public virtual decimal NFIncrement
        {
            get { return m_NFIncrement; }
        }

        /// <summary>N step of a stepped segment.</summary>
        public double NFStep
        {
            get { return m_NFStep; }
        }

        /// <summary>N the LO backs up by while a pulse gate is closed.</summary>
        public double GateBackupNFStep
        {
            get { return m_GateBackupNFStep; }
        }

        /// <summary>Reference clocks between two steps.</summary>
        public int StepRateCount
        {
            get { return m_StepRateCount; }
        }

        /// <summary>Steps the segment takes: its reference clocks over the clocks per step.</summary>
        public int StepCount
        {
            get { return (int)Math.Round(m_SweepTime * RefFreq / m_StepRateCount); }
        }

        /// <summary>Steps between two strobes of the step counter.</summary>
        public int StepStrobeCount { get; set; }

        /// <summary>Internal sweep triggers skipped before the segment runs.</summary>
        public int SkipIntSwpCount { get; set; }

        /// <summary>Delay after the sweep, in 100 ns ticks.</summary>
        public uint PostSweepDelay { get; set; }

        /// <summary>Delay before the sweep, in ticks of the sweep machine.</summary>
        public uint SweepDelay { get; set; }

        /// <summary>Time (s) the loop is given to settle before the segment runs.</summary>
        public double LoadTimer { get; set; }

        /// <summary>What starts the segment: the internal sweep trigger, or the LO itself for transitions.</summary>
        public Sync Sync { get; set; }

        public bool FastLockEnable { get; set; }

        public bool DitherResetEnable { get; set; }

        /// <summary>Whether the segment reports LO ready to the data taking.</summary>
        public bool LOReadyEnable { get; set; }

        public bool ExtendLOReady { get; set; }

        /// <summary>Whether the pretune delay compensation is applied to the segment.</summary>
        public bool ApplyDelayCompensation { get; set; }

        public LOSegmentErrorMode LOSegmentErrorMode { get; set; }

        public ConfigureRefSelect ConfigureRefSelect { get; set; }

        /// <summary>Loop bandwidth band of the segment.</summary>
        public int LoopControlBandWidth { get; set; }

        /// <summary>Band-break index the segment was planned in.</summary>
        public int LOBandIndex { get; set; }

        public GateMethod GateMethod { get; set; }

        public GateType GateType { get; set; }

        /// <summary>Gate length (s) the user asked for.</summary>
        public double GateLengthUISecs { get; set; }

        /// <summary>Time (s) the LO backs up while a pulse gate is closed.</summary>
        public double GatedBackupTime { get; set; }

        /// <summary>Divider of the reference that clocks the fractional-N synthesizer.</summary>
        public virtual int RefSelect
        {
            get { return m_RefSelect; }
            set { m_RefSelect = value; }
        }

        /// <summary>Reference (Hz) that clocks the fractional-N synthesizer; each kind of LO knows its own.</summary>
        public virtual double RefFreq
        {
            get { throw new Exception("LODataAcqSegment::get_RefFreq()"); }
        }

        /// <summary>Gate length (s) below which a pulse gate is handled as a short gate.</summary>
        public virtual double ShortGateLengthSwitchPoint
        {
            get { return 0; }
        }

        /// <summary>Works out the segment's sweep from its data-taking span; each kind of LO does its own.</summary>
        public virtual void Apply()
        {
            throw new Exception("LODataAcqSegment::Apply()");
        }

        /// <summary>A copy of the segment whose frequency points are its own copies, bound to it.</summary>
        public virtual object Clone()
        {
            LODataAcqSegment copy = (LODataAcqSegment)MemberwiseClone();
            copy.m_Start = m_Start.CloneFor(copy);
            copy.m_Stop = m_Stop.CloneFor(copy);
            copy.m_DataAcqStart = m_DataAcqStart.CloneFor(copy);
            copy.m_DataAcqStop = m_DataAcqStop.CloneFor(copy);
            return copy;
        }

        /// <summary>
        /// Smallest step, in 2^-48 N, that still gives the step its resolution: below it the
        /// step's rounding error is too large a share of the step.
        /// </summary>
        protected virtual double IncrementResolutionLimit
        {
            get { return 256; }
        }

        /// <summary>
        /// Increment (N per reference clock squared) that sweeps the fractional-N frequency from
        /// start to stop in sweepTime.
        /// </summary>
        protected virtual void CalcNFIncrement(double startFracNFreq, double stopFracNFreq, double sweepTime)
        {
            decimal increment = ((decimal)stopFracNFreq - (decimal)startFracNFreq) / ((decimal)sweepTime * (decimal)RefFreq * (decimal)RefFreq);
            m_NFIncrement = Math.Sign(increment) * QuantizeNFIncrement(increment);
        }

        /// <summary>Time the sweep really takes; without quantized increments that is the sweep time.</summary>
        protected virtual void CalcActualSweepTime()
        {
            m_ActualSweepTime = m_SweepTime;
        }

        protected virtual void ClearNFIncrements()
        {
            m_NFIncrement = 0;
            m_IncrementError = 0;
        }

        /// <summary>A short gate holds the LO (no step) and keeps the step for the gate backup.</summary>
        protected virtual void SetupShortGate(double nfStep)
        {
            m_NFStep = 0;
            m_GateBackupNFStep = nfStep;
        }

        /// <summary>
        /// Pulse gating: while the gate is closed the LO backs up by the span it swept during the
        /// gate backup time, as an N step. Short, tracking-generator or stepped-preselector gates
        /// are set up as short gates.
        /// </summary>
        protected virtual void CalculateGateParameters()
        {
            m_GateBackupNFStep = 0;
            if (GateMethod.Pulsed != GateMethod || HwAccListSweep || 0 == m_SweepTime)
            {
                return;
            }
            double nfStep = (m_Start.FracNFreq - m_Stop.FracNFreq) / m_SweepTime * GatedBackupTime / RefFreq;
            if (GateType.Length == GateType && (TGState || RFPreselStepMode || GateLengthUISecs < ShortGateLengthSwitchPoint))
            {
                SetupShortGate(nfStep);
            }
            else
            {
                m_GateBackupNFStep = nfStep;
            }
        }

        /// <summary>
        /// The magnitude of an increment rounded to the 2^-80 resolution of the increment
        /// register. An increment too large for the register sets m_IncrementError (with the
        /// increment's sign) and gives the largest one that fits; the caller then sweeps slower.
        /// </summary>
        protected decimal QuantizeNFIncrement(decimal increment)
        {
            m_IncrementError = 0;
            decimal magnitude = Math.Abs(increment);
            if (magnitude >= MaxNFIncrement)
            {
                m_IncrementError = Math.Sign(increment);
                magnitude = MaxNFIncrement - 1M / NFInfo.TwoRaisedTo80D;
            }
            return Math.Round(magnitude * NFInfo.TwoRaisedTo80D) / NFInfo.TwoRaisedTo80D;
        }

        /// <summary>
        /// A segment that holds the LO (zero span or tune) takes no post-sweep in its span, so its
        /// post-sweep time is waited after the sweep: the post-sweep delay is raised to cover it.
        /// </summary>
        protected void AdjustPostSweepDelay()
        {
            if (0 != (m_SweepMode & (LOSweepMode.ZeroSpan | LOSweepMode.Tune)))
            {
                uint ticks = (uint)Math.Ceiling(PostSweepTime / PostSweepDelayTick);
                if (ticks > PostSweepDelay)
                {
                    PostSweepDelay = ticks;
                }
            }
        }
    }
}
