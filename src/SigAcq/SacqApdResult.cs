using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Result of an amplitude probability distribution (APD) measurement: the histogram of sample
    /// magnitudes the receiver gathered (one count per magnitude bin) and whether the ADC was
    /// overloaded during it.
    /// </summary>
    public class SacqApdResult : SacqBaseResult
    {
        public HistogramSignal HistogramSignal { get; set; }

        public bool ADCOverRange { get; set; }
    }
}
