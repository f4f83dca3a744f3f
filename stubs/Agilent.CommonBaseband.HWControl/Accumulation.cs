// Stand-in for the receiver API's channel accumulation settings (outside HADS), as a plain simulated
// device: it keeps the accumulation mode and, for histogram accumulation, the histogram size (log2
// of its bins) and whether samples outside the histogram are clamped to its end bins (true) or
// dropped.
namespace Agilent.CommonBaseband.HWControl
{
    public class Accumulation
    {
        public AccumulationModes Mode { get; set; }

        public int HistogramISize { get; set; }

        public bool HistogramOutOfRange { get; set; }
    }
}
