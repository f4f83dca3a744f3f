namespace HADS
{
    /// <summary>
    /// What the RF preselector does during one LO segment of a sweep: whether it is in the path,
    /// the filter band, the tuning span and rate, the preamp and overload settings, and the
    /// register values the filter controls are programmed with. One is made per LO segment.
    /// </summary>
    public class RFPreselectorSegment
    {
        public bool RFPreselectorActive;
        public RFPresel_BandLockEnum Band;
        public bool RFPreselPreampMode;

        /// <summary>Tuning span (Hz); equal start and stop is zero span.</summary>
        public double StartFreq;
        public double StopFreq;

        /// <summary>Sweep rate (Hz/s) and the time before the sweep starts (s).</summary>
        public double SweepRate;
        public double PreSweepTime;

        /// <summary>Overload DAC code for this segment's band and span.</summary>
        public int RFPreselOverloadDac;

        /// <summary>Step mode tunes the filter in steps rather than sweeping it.</summary>
        public bool IsStepModeEnable;

        public uint StartFreqRegister;
        public uint StopFreqRegister;
        public uint SweepRateRegister;
        public uint DelayAfterINT_SWPRegister;
        public uint ExtendedStartStepFreqRegister;
        public uint StepSizeMSBRegister;
        public uint StepSizeLSBRegister;
    }
}
