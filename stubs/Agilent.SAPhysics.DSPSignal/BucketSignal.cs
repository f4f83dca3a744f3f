// Stand-in for the DSP signal library's swept bucket signal (outside HADS): one detected value per
// bucket.
using Agilent.Common.MemoryManager;

namespace Agilent.SAPhysics.DSPSignal
{
    public class BucketSignal : DSPSignal
    {
        public BucketSignal(int points, SegmentedMemoryPool<double> pool)
            : base(points, 1, pool)
        {
        }
    }
}
