using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Result of a real-time spectrum acquisition: the density histogram the receiver gathered
    /// (bin counts) and its overflow histogram, the FFTs gathered into the histogram handed over,
    /// and whether the FFT FIFO overflowed (FFTs were lost, so the acquisition was not gap-free).
    /// </summary>
    public class SacqRealTimeSAResult : SacqIQResult
    {
        public HistogramSignal HistogramSignal { get; set; }

        public HistogramSignal OverflowHistogramSignal { get; set; }

        public int HistogramFFTCounts { get; set; }

        public bool FFTFifoOverflow { get; set; }
    }
}
