// Stand-in for the signal library's memory pool (outside HADS): hands out segments from the array
// manager it was built on.
using Agilent.Common.MemoryManager;

namespace Agilent.SAPhysics.DSPSignal
{
    public class SegmentedMemoryPool<T>
    {
        private readonly ArrayManager<T> m_Manager;

        public SegmentedMemoryPool(ArrayManager<T> manager)
        {
            m_Manager = manager;
        }

        public ArraySegmentEx<T> Allocate(int length)
        {
            return m_Manager.GetSegment(length);
        }
    }
}
