// Stand-in for the memory manager's array allocator (outside HADS): every request gets a segment
// over a new zeroed array of the requested length.
namespace Agilent.Common.MemoryManager
{
    public class ArrayManager<T>
    {
        public ArraySegmentEx<T> GetSegment(int length)
        {
            return new ArraySegmentEx<T>(new T[length], 0, length);
        }

        /// <summary>Zeroes the elements of the segment, which may then be reused.</summary>
        public void ClearSegment(ArraySegmentEx<T> segment)
        {
            System.Array.Clear(segment.InnerArray(), segment.InnerLowerBound, segment.Length);
        }
    }
}
