// Stand-in for the framework's shared memory manager (outside HADS): array managers for int and
// double data and segments taken from them.
using Agilent.Common.MemoryManager;

namespace Agilent.Physics
{
    public static class MemoryManager
    {
        private static readonly ArrayManager<double> sm_ArrayManagerDouble = new ArrayManager<double>();
        private static readonly ArrayManager<int> sm_ArrayManagerInt = new ArrayManager<int>();

        public static ArrayManager<double> ArrayManagerDouble
        {
            get { return sm_ArrayManagerDouble; }
        }

        public static ArraySegmentEx<double> GetSegmentDouble(int length)
        {
            return sm_ArrayManagerDouble.GetSegment(length);
        }

        public static ArraySegmentEx<int> GetSegmentInt(int length)
        {
            return sm_ArrayManagerInt.GetSegment(length);
        }

        public static void ClearSegment(ArraySegmentEx<int> segment)
        {
            sm_ArrayManagerInt.ClearSegment(segment);
        }
    }
}
