namespace HADS.SigAcq
{
    /// <summary>
    /// Result of one power accumulation of a list-sequencer acquisition: when it really started
    /// (seconds after the trigger), the IF bandwidth and sample period it ran with, the factor that
    /// turns its accumulated sum into a mean power, the shortest recovery the receiver needs after
    /// it (seconds), and whether the ADC was overloaded during it.
    /// </summary>
    public class SacqListSeqPwrAccResult
    {
        public double ActualDelay { get; set; }

        public double ActualIFBW { get; set; }

        public double ActualSamplePeriod { get; set; }

        public double ScaleFactor { get; set; }

        public double MinRecovery { get; set; }

        public bool ADCOverRange { get; set; }
    }
}
