// Stand-in for the DSP signal library's swept bucket signal (outside HADS): one detected value per
// bucket. A signal read by several receivers holds a merged buffer: Data gives the sub-buffer of
// the calling thread (or the active one), else the whole merged buffer.
using Agilent.Common.MemoryManager;

namespace Agilent.SAPhysics.DSPSignal
{
    public class BucketSignal : DSPSignal
    {
        public BucketSignal(int points, SegmentedMemoryPool<double> pool)
            : base(points, 1, pool)
        {
        }

        private readonly MergedDataBuffer<double> m_Merged;

        /// <summary>A signal read by several receivers: a merged buffer of points values each.</summary>
        public BucketSignal(int points, int receivers)
            : base(points, 1, null)
        {
            m_Merged = new MergedDataBuffer<double>(points, receivers);
        }

        public new IDataBuffer Data
        {
            get { return (m_Merged != null) ? (m_Merged.Current ?? m_Merged) : base.Data; }
        }
    }
}
