/*
 * Programs a numerically controlled oscillator that serves eight parallel channels from one phase
 * accumulator. SetFrequency turns a frequency into a 32-bit phase step at the 2.4 GHz clock,
 * writes the shared increment and a per-channel starting offset, then pulses load and reset. Init
 * must confirm that every latch is bound before SetFrequency writes anything, and the last written
 * frequency is cached so that a repeated request is skipped.
 */
using System;
using Agilent.Physics;

namespace HADS
{
    public class Aif255NCOControl : LogicalMeasHW
    {
        public const double DefaultReferenceBin = 434.0;

        private const uint PHASE_BITS = 32;
        private const double CLOCK_FREQ = 2.4e9;

        public ManagedLatch ml_PhaseIncrement;
        public ManagedLatch ml_Channel0Offset;
        public ManagedLatch ml_Channel1Offset;
        public ManagedLatch ml_Channel2Offset;
        public ManagedLatch ml_Channel3Offset;
        public ManagedLatch ml_Channel4Offset;
        public ManagedLatch ml_Channel5Offset;
        public ManagedLatch ml_Channel6Offset;
        public ManagedLatch ml_Channel7Offset;
        public ManagedLatch ml_Load;
        public ManagedLatch ml_Reset;

        /// <summary>
        /// Set by Init only when every latch exists and is bound; Bind alone never sets it.
        /// </summary>
        private bool m_ValidHardware;
        /// <summary>
        /// Last frequency written to hardware; it starts at 0.0, so a first request for 0.0 returns
        /// true without writing anything.
        /// </summary>
        private double m_CurrentFreq;
        private double m_DeltaFreq;
        private double m_ReferenceBin;
        private double m_PhaseDeltaFactor;


        public double CurrentFrequency
        {
            get { return m_CurrentFreq; }
        }

        public double DeltaFrequency
        {
            get { return m_DeltaFreq; }
            set { m_DeltaFreq = value; }
        }

        public double ReferenceBin
        {
            get { return m_ReferenceBin; }
            set { m_ReferenceBin = value; }
        }

        public double PhaseDeltaFactor
        {
            get { return m_PhaseDeltaFactor; }
            set { m_PhaseDeltaFactor = value; }
        }

        public Aif255NCOControl()
        {
            m_ValidHardware = false;
            m_CurrentFreq = 0.0;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ml_PhaseIncrement.Bind(hwMgr);
            ml_Channel0Offset.Bind(hwMgr);
            ml_Channel1Offset.Bind(hwMgr);
            ml_Channel2Offset.Bind(hwMgr);
            ml_Channel3Offset.Bind(hwMgr);
            ml_Channel4Offset.Bind(hwMgr);
            ml_Channel5Offset.Bind(hwMgr);
            ml_Channel6Offset.Bind(hwMgr);
            ml_Channel7Offset.Bind(hwMgr);
            ml_Load.Bind(hwMgr);
            ml_Reset.Bind(hwMgr);
        }

        public override void Init()
        {
            if (null != ml_PhaseIncrement && ml_PhaseIncrement.Bound &&
                null != ml_Channel0Offset && ml_Channel0Offset.Bound &&
                null != ml_Channel1Offset && ml_Channel1Offset.Bound &&
                null != ml_Channel2Offset && ml_Channel2Offset.Bound &&
                null != ml_Channel3Offset && ml_Channel3Offset.Bound &&
                null != ml_Channel4Offset && ml_Channel4Offset.Bound &&
                null != ml_Channel5Offset && ml_Channel5Offset.Bound &&
                null != ml_Channel6Offset && ml_Channel6Offset.Bound &&
                null != ml_Channel7Offset && ml_Channel7Offset.Bound &&
                null != ml_Reset && ml_Reset.Bound &&
                null != ml_Load && ml_Load.Bound)
            {
                m_ValidHardware = true;
            }
        }

        // Operational APIs

        public bool SetFrequency(double freq)
        {
            bool retVal = false;

            // A request equal to the cached frequency returns true without touching the latches,
            // even when the hardware is not valid; otherwise invalid hardware returns false and
            // the cache stays unchanged.
            if (freq == m_CurrentFreq)
            {
                retVal = true;
            }
            else if (m_ValidHardware)
            {
                /* The frequencies passed in to this function are the required IF frequencies for channels 0 through 7.
                 * The phase increment must be computed for data rate conversion (DRC), even though we are feeding
                 * Analog->Digital (A2D) within the Aif255 board.  The NCO interface is intended to support both
                 * A2D and D2A operations, where DRC is only applicable to A2D operation.
                 */
                double phase = freq * Math.Pow(2.0, PHASE_BITS) / CLOCK_FREQ;

                // Eight channels each step one clock, so the shared accumulator advances 8 times
                // the per-clock phase. The value truncates and wraps modulo 2^32 to fit the
                // accumulator.
                ml_PhaseIncrement.Set(WrapPhase(phase * 8.0));

                // Channel k starts k steps ahead, so the eight channels cover consecutive samples.
                // For 300 MHz the step is 300e6 * 2^32 / 2.4e9 = 536870912, channel 1 gets
                // 536870912, channel 7 gets 3758096384, and the increment 8 * 536870912 wraps to
                // 0.
                ml_Channel0Offset.Set(0u);
                ml_Channel1Offset.Set(WrapPhase(phase));
                ml_Channel2Offset.Set(WrapPhase(phase * 2.0));
                ml_Channel3Offset.Set(WrapPhase(phase * 3.0));
                ml_Channel4Offset.Set(WrapPhase(phase * 4.0));
                ml_Channel5Offset.Set(WrapPhase(phase * 5.0));
                ml_Channel6Offset.Set(WrapPhase(phase * 6.0));
                ml_Channel7Offset.Set(WrapPhase(phase * 7.0));

                // Load is written before reset, and only after the increment and all eight offsets
                // are in place.
                ml_Load.Set(1);
                ml_Reset.Set(1);

                // The cache is updated only after every latch write has been issued.
                m_CurrentFreq = freq;

                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Only pulses reset; the increment and offsets keep their last written values.
        /// </summary>
        public void Restart()
        {
            ml_Reset.Set(1);
        }

        /// <summary>
        /// The remainder keeps the sign of the input, and the unchecked casts fold a negative
        /// result into the upper half of the range, so -536870912 becomes 3758096384; the long cast
        /// truncates fractions toward zero.
        /// </summary>
        private static uint WrapPhase(double value)
        {
            return unchecked((uint)(long)(value % Math.Pow(2.0, PHASE_BITS)));
        }
    }
}
