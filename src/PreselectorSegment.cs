namespace HADS
{
    /// <summary>
    /// One piece of a sweep as the YIG preselector follows it: where the filter starts and stops,
    /// the part of it that data is taken over, and the register values worked out for it.
    /// PreviewFullSweep fills the frequencies and times, InitializeFullSweep the registers, and
    /// SetupSweep writes them to the hardware.
    /// </summary>
    public class PreselectorSegment
    {
        /// <summary>Whether the preselector tunes in this segment; an inactive one is not programmed.</summary>
        public bool PreselectorActive;
        /// <summary>Harmonic band of the segment.</summary>
        public int Band;
        /// <summary>Frequency (Hz) the filter starts from, backed up ahead of DataAcqStartFreq.</summary>
        public double StartFreq;
        /// <summary>Frequency (Hz) the filter stops at.</summary>
        public double StopFreq;
        /// <summary>Frequency (Hz) data taking starts at.</summary>
        public double DataAcqStartFreq;
        /// <summary>Frequency (Hz) data taking stops at.</summary>
        public double DataAcqStopFreq;
        /// <summary>Time (s) data taking lasts.</summary>
        public double DataAcqSweepTime;
        /// <summary>Frequency step (Hz) between buckets.</summary>
        public double StepFreq;
        /// <summary>Whether the filter is parked at each step rather than swept.</summary>
        public bool SteppedSegment;
        /// <summary>Whether the start was backed up from an earlier segment rather than being the first.</summary>
        public bool BackedUpToStart;
        /// <summary>Scan-up rate (MHz/ms) for this segment.</summary>
        public double ScanUpSweepRateNormal;
        /// <summary>Whether the band-crossing filter may be used for this segment.</summary>
        public bool UseBfcIfDesired = true;
        /// <summary>Delay (s) for the buckets thrown away at the start of a gated segment.</summary>
        public double GateDiscardedBucketsDelay;

        /// <summary>Delay (s) after the sweep starts before data taking starts.</summary>
        public double DelayAfterSweepBeforeDataAcq;
        /// <summary>Dehysteresis pulse period (s).</summary>
        public double DehysteresisPulsePeriod;
        /// <summary>Delay-compensation step adjust for the scan, in register counts.</summary>
        public int DelayCompStepAdjustScan;
        /// <summary>Additional step adjust for a backed-up segment, in register counts.</summary>
        public int AdditionalStepAdjust;

        public uint StartFreqRegister;
        public uint StopFreqRegister;
        public uint SweepRateRegister;
        public uint DelayAfterINT_SWPRegister;
        public uint DehysteresisPulsePeriodRegister;
        public uint ScanUpSettlingTimeRegister;

        /// <summary>
        /// Rate (Hz/s) the filter sweeps at while data is taken; 0 for a parked segment or one with
        /// no sweep time.
        /// </summary>
        public double SweepRate
        {
            get
            {
                if (DataAcqSweepTime <= 0.0)
                    return 0.0;
                return (DataAcqStopFreq - DataAcqStartFreq) / DataAcqSweepTime;
            }
        }

        /// <summary>
        /// Time (s) the filter takes to sweep from StartFreq up to DataAcqStartFreq; 0 when it does
        /// not sweep.
        /// </summary>
        public double PreSweepTime
        {
            get
            {
                double rate = SweepRate;
                if (rate == 0.0)
                    return 0.0;
                return (DataAcqStartFreq - StartFreq) / rate;
            }
        }

        /// <summary>
        /// Sweep rate of the segment relative to its normal scan-up rate (both in GHz/s); 0 when no
        /// scan-up rate is known.
        /// </summary>
        public double SweepRateFactor
        {
            get
            {
                if (ScanUpSweepRateNormal <= 0.0)
                    return 0.0;
                return (SweepRate / 1.0e9) / ScanUpSweepRateNormal;
            }
        }
    }
}
