using System;

namespace HADS
{
    /// <summary>
    /// The Presto fractional-N synthesizer of the VCO first LOs (LOFracN_n). A sweep is five
    /// 64-bit words in the hop RAM (pre-start, start, increment, stop, post-stop, as the FracN
    /// bits of the sweep info); the LO controller's segment counter walks it from the hop start,
    /// five words per segment. A single sweep can also go straight to the working registers.
    /// The step register holds the FracN step of gated sweeps; the diagnostic port reads the
    /// internal registers back by address.
    /// </summary>
    public class Presto : LogicalMeasHW, IFracN
    {
        /// <summary>Hop RAM words per sweep segment.</summary>
        public const int WordsPerSegment = 5;

        public ManagedLatch HopRamLatch;
        public ManagedLatch HopStartLatch;
        public ManagedLatch StartFreqLatch;
        public ManagedLatch StopFreqLatch;
        public ManagedLatch IncrementLatch;
        public ManagedLatch PreStartLatch;
        public ManagedLatch PostStopLatch;
        public ManagedLatch StepFreqLatch;
        public ManagedLatch DoStepLatch;
        public ManagedLatch DitherRunLatch;
        public ManagedLatch PreScalerLatch;
        public ManagedLatch DeltaPhaseLatch;
        public ManagedLatch AccumulatorResetLatch;
        public ManagedLatch AccumulatorStrobeLatch;
        public ManagedLatch DiagnosticAddressLatch;
        public ManagedLatch DiagnosticReadLatch;

        private FracNSweepInfo[] m_Sweeps = new FracNSweepInfo[0];
        private FracNrole m_Role;

        public override void Bind(HardwareManager hwMgr)
        {
            HopRamLatch.Bind(hwMgr);
            HopStartLatch.Bind(hwMgr);
            StartFreqLatch.Bind(hwMgr);
            StopFreqLatch.Bind(hwMgr);
            IncrementLatch.Bind(hwMgr);
            PreStartLatch.Bind(hwMgr);
            PostStopLatch.Bind(hwMgr);
            StepFreqLatch.Bind(hwMgr);
            DoStepLatch.Bind(hwMgr);
            DitherRunLatch.Bind(hwMgr);
            PreScalerLatch.Bind(hwMgr);
            DeltaPhaseLatch.Bind(hwMgr);
            AccumulatorResetLatch.Bind(hwMgr);
            AccumulatorStrobeLatch.Bind(hwMgr);
            DiagnosticAddressLatch.Bind(hwMgr);
            DiagnosticReadLatch.Bind(hwMgr);
        }

        public SweepConfig SweepConfig { get; set; }

        /// <summary>The sweeps last loaded into the hop RAM.</summary>
        public FracNSweepInfo[] FracNSweeps
        {
            get { return m_Sweeps; }
        }

        public FracNrole Role
        {
            get { return m_Role; }
        }

        public int DitherRun
        {
            set { DitherRunLatch.Set(value); }
        }

        public NFInfo Step
        {
            set { StepFreqLatch.Set(value.Bits); }
        }

        /// <summary>Adds the step register to the frequency once.</summary>
        public void DoStep()
        {
            DoStepLatch.Set(1);
            DoStepLatch.Set(0);
        }

        public int PreScaler
        {
            set { PreScalerLatch.Set(value); }
        }

        public int DeltaPhase
        {
            set { DeltaPhaseLatch.Set(value); }
        }

        public void InitForRole(FracNrole role, double InitialStartFreq, double InitialRefFreq)
        {
            m_Role = role;
            PowerUpInit(InitialStartFreq, InitialRefFreq);
        }

        /// <summary>
        /// Loads every sweep into the hop RAM, five words each, and points the hop start at the
        /// first.
        /// </summary>
        public void InitializeFullSweep(FracNSweepInfo[] sweepInfo)
        {
            ulong[] words = new ulong[sweepInfo.Length * WordsPerSegment];
            for (int i = 0; i < sweepInfo.Length; i++)
            {
                FracNSweepInfo sweep = sweepInfo[i];
                int word = i * WordsPerSegment;
                words[word] = sweep.PreStart.Bits;
                words[word + 1] = sweep.Start.Bits;
                words[word + 2] = sweep.Increment.Bits;
                words[word + 3] = sweep.Stop.Bits;
                words[word + 4] = sweep.PostStop.Bits;
            }
            HopRamLatch.Set(words.Length, words, 0);
            HopStartLatch.Set(0);
            m_Sweeps = sweepInfo;
        }

        /// <summary>
        /// Makes segment segNum (from 1) the next the FracN runs: the hop start moves to its first
        /// word. Returns that word's address.
        /// </summary>
        public int SetSegment(int segNum)
        {
            int address = (segNum - 1) * WordsPerSegment;
            HopStartLatch.Set(address);
            return address;
        }

        /// <summary>Writes one sweep to the working registers.</summary>
        public void SetupSweep(FracNSweepInfo sweepInfo)
        {
            PreStartLatch.Set(sweepInfo.PreStart.Bits);
            StartFreqLatch.Set(sweepInfo.Start.Bits);
            IncrementLatch.Set(sweepInfo.Increment.Bits);
            StopFreqLatch.Set(sweepInfo.Stop.Bits);
            PostStopLatch.Set(sweepInfo.PostStop.Bits);
        }

        /// <summary>
        /// Power-up: the accumulator is held in reset while the start frequency is loaded with no
        /// increment, the step is executed once, and the accumulator strobe goes back high.
        /// </summary>
        public void PowerUpInit(double InitialStartFreq, double InitialRefFreq)
        {
            AccumulatorResetLatch.Set(1);
            NFFreqInfo start = new NFFreqInfo(InitialRefFreq);
            start.Freq = InitialStartFreq;
            StartFreqLatch.Set(start.Bits);
            StopFreqLatch.Set(start.Bits);
            IncrementLatch.Set(0);
            DoStep();
            AccumulatorResetLatch.Set(0);
            AccumulatorStrobeLatch.Set(1);
        }

        /// <summary>One strobe of the phase accumulator: low, then back high.</summary>
        public void StrobePhaseAccumulator()
        {
            AccumulatorStrobeLatch.Set(0);
            AccumulatorStrobeLatch.Set(1);
        }
    }
}
