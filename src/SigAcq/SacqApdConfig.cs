namespace HADS.SigAcq
{
    /// <summary>
    /// Settings of an amplitude probability distribution (APD) measurement: the offset and shift
    /// applied to the samples before they are binned, whether out-of-range samples are counted, and
    /// the measurement time in seconds.
    /// </summary>
    public class SacqApdConfig
    {
        public double Offset { get; set; }

        public double Shift { get; set; }

        public bool HistogramOutOfRange { get; set; }

        public double MeasTime { get; set; }
    }
}
