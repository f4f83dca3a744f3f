// Stand-in for the memory manager's array segment (outside HADS): a run of elements of a larger
// array, as System.ArraySegment, with the inner array and its start handed out for I/O.
namespace Agilent.Common.MemoryManager
{
    public class ArraySegmentEx<T>
    {
        private readonly T[] m_Array;
        private readonly int m_Offset;
        private int m_Count;
        private readonly int m_MaxLength;

        public ArraySegmentEx(T[] array, int offset, int count)
        {
            m_Array = array;
            m_Offset = offset;
            m_Count = count;
            m_MaxLength = count;
        }

        public T[] InnerArray()
        {
            return m_Array;
        }

        public int InnerLowerBound
        {
            get { return m_Offset; }
        }

        public int Length
        {
            get { return m_Count; }
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= m_Count)
                    throw new System.IndexOutOfRangeException();
                return m_Array[m_Offset + index];
            }
            set
            {
                if (index < 0 || index >= m_Count)
                    throw new System.IndexOutOfRangeException();
                m_Array[m_Offset + index] = value;
            }
        }

        /// <summary>Elements in the segment, the same as Length.</summary>
        public int Count
        {
            get { return m_Count; }
        }

        /// <summary>Elements the segment can hold: the count it was made with.</summary>
        public int MaxLength
        {
            get { return m_MaxLength; }
        }

        /// <summary>Sets the elements in use, within MaxLength.</summary>
        public void Resize(int count)
        {
            if (count < 0 || count > MaxLength)
                throw new System.ArgumentOutOfRangeException("count");
            m_Count = count;
        }
    }
}
