namespace HADS
{
    /// <summary>
    /// Base of the logical hardware that follows a sweep: it is set up for a sweep span or tuned to
    /// one frequency, may be locked to one band, and knows the span and amplitudes the user asked
    /// for.
    /// </summary>
    public abstract class SweptLogicalMeasHW : LogicalMeasHW
    {
        /// <summary>Hz in a GHz.</summary>
        protected const double giga = 1.0e9;

        protected int m_BandLock;
        protected int m_LOBandLock;

        /// <summary>
        /// Entries of a synthesizer's capability strings: the driver (control code and phase
        /// noise), the bandwidth optimizations ("FixedTuned,Swept") and the LO paths ("SLW,SLN").
        /// </summary>
        protected static class Capability
        {
            public const int Drivers = 0;
            public const int BandwidthOptimizations = 1;
            public const int LOPaths = 2;
        }

        /// <summary>
        /// RF band routes an LO band can use beyond the mixing bands: the external mixer's grid
        /// outputs, on the mixer band routes ExMxBandX1, X2, X2A and X2B.
        /// </summary>
        protected enum rfBand
        {
            GridOut2_4_HighUnused = MixFreqBandRouteSelectEnum.ExMxBandX1,
            GridX2YIG2_4_2_0 = MixFreqBandRouteSelectEnum.ExMxBandX2,
            GridX2YIG2_4_0_0 = MixFreqBandRouteSelectEnum.ExMxBandX2A,
            GridX2YIG2_4_0_2 = MixFreqBandRouteSelectEnum.ExMxBandX2B
        }

        /// <summary>
        /// Column of the per-loop tables of the LO alignment data: the dual-loop value first, then
        /// the single-loop value.
        /// </summary>
        public enum LO_INDEX
        {
            LO_DUAL = 0,
            LO_SINGLE = 1
        }

        /// <summary>Whether an external frequency reference is detected.</summary>
        public enum ReferenceDetect
        {
            RefDetect_ExtOff = 0,
            RefDetect_ExtOn = 1
        }

        public SweptLogicalMeasHW()
            : base()
        {
            m_BandLock = BandLockState.NotBandLocked;
            m_LOBandLock = BandLockState.NotBandLocked;
        }

        /// <summary>
        /// Band the sweep is held in; BandLockState.NotBandLocked (-1) lets the band follow the
        /// frequency.
        /// </summary>
        public virtual int BandLock
        {
            get { return m_BandLock; }
            set { m_BandLock = value; }
        }

        /// <summary>
        /// LO band the sweep is held in; BandLockState.NotBandLocked (-1) when not locked.
        /// </summary>
        public virtual int LOBandLock
        {
            get { return m_LOBandLock; }
            set { m_LOBandLock = value; }
        }

        /// <summary>Center frequency (Hz) the user asked for at the start of the sweep.</summary>
        public double UserStartCenterFreq { get; set; }

        /// <summary>Center frequency (Hz) the user asked for at the stop of the sweep.</summary>
        public double UserStopCenterFreq { get; set; }

        /// <summary>Amplitude the user asked for at the start of the sweep.</summary>
        public double UserStartCenterAmpl { get; set; }

        /// <summary>Amplitude the user asked for at the stop of the sweep.</summary>
        public double UserStopCenterAmpl { get; set; }

        /// <summary>
        /// Sets the hardware up for a sweep from startFrequency to stopFrequency (Hz) taking
        /// sweepTime seconds over nBuckets buckets. Hardware that does not follow a sweep span
        /// has nothing to set up.
        /// </summary>
        public virtual void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
        {
        }

        /// <summary>
        /// Mixer band route that a harmonic band number stands for: the band numbers are the route
        /// values (0 the low band, n the microwave band n).
        /// </summary>
        public virtual MixFreqBandRouteSelectEnum GetMixFreqBandRoute(int harmonicBand)
        {
            return (MixFreqBandRouteSelectEnum)harmonicBand;
        }

        /// <summary>
        /// Tunes the hardware to one frequency (Hz). Hardware that does not tune has nothing to do.
        /// </summary>
        public virtual void Tune(double centerFrequency)
        {
        }
    }
}
