namespace HADS.SigAcq
{
    /// <summary>
    /// Result of one power accumulation of a list-sequencer acquisition: when it really started
    /// (seconds after the trigger), and the IF bandwidth and sample period it ran with.
    /// </summary>
    public class SacqListSeqPwrAccResult
    {
        public double ActualDelay { get; set; }

        public double ActualIFBW { get; set; }

        public double ActualSamplePeriod { get; set; }
    }
}
