using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// One segment of the first LO's sweep: how it moves (swept, stepped, tuned), the part of it
    /// data is taken over, and the times around it. Each kind of synthesizer derives its own
    /// segment that works out its hardware settings; the other swept hardware reads these values
    /// to follow the LO.
    /// The FracN figures are in units of the reference: an increment is the change of N per
    /// reference clock, quantized to the 48 fractional bits the FracN holds.
    /// </summary>
    public class LODataAcqSegment : ICloneable
    {
        /// <summary>Ticks of the 10 MHz sweep-delay counters, in seconds.</summary>
        protected const double DelayCounterTick = 100e-9;

        protected LOSweepMode m_SweepMode;
        protected LOFreqInfo m_DataAcqStart;
        protected LOFreqInfo m_DataAcqStop;
        protected double m_DataAcqSweepTime;
        protected double m_MaximumSweepRate;
        protected double m_PreSweepTime;
        protected LOMode m_LOMode;

        protected LOFreqInfo m_Start;
        protected LOFreqInfo m_Stop;
        protected double m_SweepTime;
        protected double m_SweepRate;
        protected double m_ActualSweepTime;
        protected decimal m_NFIncrement;
        protected long m_IncrementError;
        protected double m_NFStep;
        protected double m_GateBackupNFStep;
        protected ResolutionStatus m_ResolutionStatus;
        protected int m_StepRateCount;
        protected int m_StepStrobeCount;
        protected double m_TGStart;
        protected double m_TGStop;
        protected double m_TGSweepTime;
        protected int m_LOBand;
        protected int m_RefSelect;

        private readonly int m_NBuckets;
        private readonly double m_IFFreq;
        private int m_LOHarmonic;
        private int m_VCOHarmonic;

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

            // A data segment reports when the LO is ready and when it fails to lock; transition
            // segments switch both off.
            LOReadyEnable = true;
            LOSegmentErrorMode = LOSegmentErrorMode.LockError;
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

        /// <summary>Where the LO starts, pre-sweep included.</summary>
        public LOFreqInfo Start
        {
            get { return m_Start; }
        }

        /// <summary>Where the LO stops, post-sweep included.</summary>
        public LOFreqInfo Stop
        {
            get { return m_Stop; }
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

        /// <summary>Time (s) the LO sweeps on after data taking stops.</summary>
        public double PostSweepTime { get; set; }

        /// <summary>Time (s) added to the sweep past the post-sweep, to take the last data.</summary>
        public double ExtendSweepTime { get; set; }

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

        /// <summary>Buckets of data taken over the segment.</summary>
        public int NBuckets
        {
            get { return m_NBuckets; }
        }

        /// <summary>IF (Hz) the mixer equation of the segment works with.</summary>
        public double IFFreq
        {
            get { return m_IFFreq; }
        }

        /// <summary>Harmonic of the LO the segment mixes on.</summary>
        public int LOHarmonic
        {
            get { return m_LOHarmonic; }
            set { m_LOHarmonic = value; }
        }

        /// <summary>Multiplication from the VCO up to the LO.</summary>
        public int VCOHarmonic
        {
            get { return m_VCOHarmonic; }
            set { m_VCOHarmonic = value; }
        }

        /// <summary>LO band (band-break index) of the segment.</summary>
        public virtual int LOBand
        {
            get { return m_LOBand; }
            set { m_LOBand = value; }
        }

        /// <summary>Index of the LO band in the tables the preselector reads by band.</summary>
        public int LOBandIndex
        {
            get { return m_LOBand; }
        }

        /// <summary>VCO (of several) the segment runs on.</summary>
        public int VCOBand { get; set; }

        /// <summary>Whether the reference and the LO band are chosen by the synthesizer or set by hand.</summary>
        public ConfigureRefSelect ConfigureRefSelect { get; set; }

        public ConfigureLOBand ConfigureLOBand { get; set; }

        /// <summary>Reference (Hz) the FracN of the segment runs from.</summary>
        public virtual double RefFreq
        {
            get { return 50e6; }
        }

        /// <summary>Reference the segment selects.</summary>
        public virtual int RefSelect
        {
            get { return m_RefSelect; }
            set { m_RefSelect = value; }
        }

        /// <summary>Time (s) the LO takes for the whole segment.</summary>
        public double SweepTime
        {
            get { return m_SweepTime; }
        }

        /// <summary>Time (s) the segment really lasts once the increment is quantized.</summary>
        public double ActualSweepTime
        {
            get { return m_ActualSweepTime; }
        }

        /// <summary>Rate (Hz/s) the LO sweeps at.</summary>
        public double SweepRate
        {
            get { return m_SweepRate; }
            set { m_SweepRate = value; }
        }

        /// <summary>Change of N per reference clock, quantized.</summary>
        public virtual decimal NFIncrement
        {
            get { return m_NFIncrement; }
        }

        /// <summary>Step of N each step of a stepped sweep.</summary>
        public double NFStep
        {
            get { return m_NFStep; }
        }

        /// <summary>Step of N the LO backs up by at a gate.</summary>
        public double GateBackupNFStep
        {
            get { return m_GateBackupNFStep; }
        }

        /// <summary>Reference clocks between the steps of a stepped sweep.</summary>
        public uint StepRateCount
        {
            get { return (uint)m_StepRateCount; }
        }

        /// <summary>Steps the segment takes: its sweep time in step periods, rounded up.</summary>
        public ulong StepCount
        {
            get
            {
                if (0 >= m_StepRateCount)
                    return 0;
                return (ulong)Math.Ceiling(m_SweepTime * RefFreq / m_StepRateCount);
            }
        }

        /// <summary>Steps of the backup per gate strobe.</summary>
        public int StepStrobeCount
        {
            get { return m_StepStrobeCount; }
            set { m_StepStrobeCount = value; }
        }

        /// <summary>Whether the FracN increment resolves the sweep.</summary>
        public ResolutionStatus ResolutionStatus
        {
            get { return m_ResolutionStatus; }
        }

        /// <summary>Span (Hz) and time (s) the tracking generator follows.</summary>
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

        public Sync Sync { get; set; }

        /// <summary>Whether the pretune delay compensation applies to the segment.</summary>
        public bool ApplyDelayCompensation { get; set; }

        public bool LOReadyEnable { get; set; }

        public bool ExtendLOReady { get; set; }

        public LOSegmentErrorMode LOSegmentErrorMode { get; set; }

        public bool FastLockEnable { get; set; }

        public bool DitherResetEnable { get; set; }

        /// <summary>Delays before and after the sweep, in 100 ns ticks.</summary>
        public uint SweepDelay { get; set; }

        public uint PostSweepDelay { get; set; }

        /// <summary>Internal sweep triggers to skip before the segment runs.</summary>
        public int SkipIntSwpCount { get; set; }

        /// <summary>Time (s) the segment's registers take to load before it runs.</summary>
        public double LoadTimer { get; set; }

        /// <summary>Loop filter setting the segment runs with.</summary>
        public int LoopControlBandWidth { get; set; }

        /// <summary>Phase detector the loop locks with.</summary>
        public PLLMode PLLMode { get; set; }

        /// <summary>Gating the sweep runs under.</summary>
        public GateMethod GateMethod { get; set; }

        public GateType GateType { get; set; }

        /// <summary>Gate length (s) the user asked for.</summary>
        public double GateLengthUISecs { get; set; }

        /// <summary>Time (s) the LO backs up by at a gate.</summary>
        public double GatedBackupTime { get; set; }

        /// <summary>Resolution bandwidth (Hz) data is taken with.</summary>
        public double ResBw { get; set; }

        /// <summary>Gate length (s) in whole ticks of the delay counters.</summary>
        public double GateLengthQuantizedSecs
        {
            get { return Math.Ceiling(GateLengthUISecs / DelayCounterTick) * DelayCounterTick; }
        }

        /// <summary>Gates shorter than this (s) hold the LO instead of sweeping through them.</summary>
        public virtual double ShortGateLengthSwitchPoint
        {
            get { return 0.0; }
        }

        /// <summary>Smallest increment, in FracN LSBs, that still resolves a sweep.</summary>
        protected virtual double IncrementResolutionLimit
        {
            get { return 1.0; }
        }

        /// <summary>Works out the hardware settings of the segment from its frequencies and times.</summary>
        public virtual void Apply()
        {
            throw new Exception("LODataAcqSegment::Apply()");
        }

        /// <summary>A copy with its own frequencies, bound to the copy.</summary>
        public virtual object Clone()
        {
            LODataAcqSegment copy = (LODataAcqSegment)MemberwiseClone();
            copy.m_DataAcqStart = m_DataAcqStart.CloneFor(copy);
            copy.m_DataAcqStop = m_DataAcqStop.CloneFor(copy);
            copy.m_Start = m_Start.CloneFor(copy);
            copy.m_Stop = m_Stop.CloneFor(copy);
            return copy;
        }

        /// <summary>Backup step and strobe count of gated sweeps; none without a gate.</summary>
        protected virtual void CalculateGateParameters()
        {
            m_GateBackupNFStep = 0.0;
        }

        /// <summary>
        /// Increment for a sweep from one FracN frequency to another in sweepTime: the change of N
        /// per reference clock, quantized; a change too fine for the FracN quantizes to 0.
        /// </summary>
        protected virtual void CalcNFIncrement(double startFracNFreq, double stopFracNFreq, double sweepTime)
        {
            decimal increment = 0.0M;
            if (startFracNFreq != stopFracNFreq)
            {
                increment = (decimal)stopFracNFreq - (decimal)startFracNFreq;
                increment /= (decimal)sweepTime * (decimal)RefFreq;
                increment /= (decimal)RefFreq;
            }
            m_NFIncrement = Math.Sign(increment) * QuantizeNFIncrement(increment);
        }

        /// <summary>
        /// Size of an increment in whole FracN LSBs (2^-48); an increment that falls below
        /// IncrementResolutionLimit sets the increment error.
        /// </summary>
        protected decimal QuantizeNFIncrement(decimal increment)
        {
            decimal lsbs = Math.Round(Math.Abs(increment) * (decimal)NFflt64.TwoRaisedTo48);
            m_IncrementError = 0;
            if (0 != increment && lsbs < (decimal)IncrementResolutionLimit)
                m_IncrementError = 1;
            return lsbs / (decimal)NFflt64.TwoRaisedTo48;
        }

        /// <summary>A short gate holds the LO (no step) and keeps the step for the gate backup.</summary>
        protected virtual void SetupShortGate(double nfStep)
        {
            m_NFStep = 0;
            m_GateBackupNFStep = nfStep;
        }

        protected virtual void ClearNFIncrements()
        {
            m_NFIncrement = 0.0M;
            m_IncrementError = 0;
        }

        /// <summary>A segment that has to retune waits its load time after the sweep.</summary>
        protected void AdjustPostSweepDelay()
        {
            if ((m_SweepMode & LOSweepMode.Tune) != 0)
            {
                uint loadTicks = (uint)Math.Ceiling(LoadTimer / DelayCounterTick);
                if (loadTicks > PostSweepDelay)
                    PostSweepDelay = loadTicks;
            }
        }

        /// <summary>Time the LO really takes: a sweep runs at the quantized increment.</summary>
        protected virtual void CalcActualSweepTime()
        {
            if (m_SweepMode == LOSweepMode.Swept)
            {
                decimal absIncrement = Math.Abs(m_NFIncrement);
                if (absIncrement > 0)
                {
                    double deltaFracNF = m_Stop.FracNFreq - m_Start.FracNFreq;
                    m_ActualSweepTime = (double)((decimal)Math.Abs(deltaFracNF) / (absIncrement * (decimal)RefFreq * (decimal)RefFreq));
                }
                else
                {
                    m_ActualSweepTime = 0;
                }
            }
            else if ((m_SweepMode & LOSweepMode.ZeroSpan) != 0 && (m_SweepMode & LOSweepMode.Tune) == 0)
            {
                m_ActualSweepTime = m_DataAcqSweepTime;
            }
            else
            {
                m_ActualSweepTime = m_SweepTime;
            }
        }
    }
}
