// Stand-in for the DSP signal library's histogram signal (outside HADS): the words of a receiver's
// histogram memory; the memory size is the words the signal's buffer holds.
namespace Agilent.SAPhysics.DSPSignal
{
    public class HistogramSignal : RawSignal
    {
        public HistogramSignal(int words)
            : base(words)
        {
        }

        /// <summary>Words of histogram memory the signal holds.</summary>
        public int HistogramMemorySize
        {
            get { return Data.Buffer.Length - Data.Offset; }
        }
    }
}
