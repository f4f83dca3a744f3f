// Stand-in for the DSP signal library's I/Q signal (outside HADS): points of interleaved I and Q
// doubles.
using Agilent.Common.MemoryManager;

namespace Agilent.SAPhysics.DSPSignal
{
    public class IQSignal : DSPSignal
    {
        public IQSignal(int points)
            : base(points, 2, null)
        {
        }

        public IQSignal(int points, SegmentedMemoryPool<double> pool)
            : base(points, 2, pool)
        {
        }
    }
}
