// Stand-in for the memory manager's resizable array segment (outside HADS): a window of Count
// elements starting at InnerLowerBound in a backing array of MaxLength usable elements.
using System;

namespace Agilent.Common.MemoryManager
{
    public class ArraySegmentEx<T>
    {
        private T[] m_Array;
        private int m_LowerBound;
        private int m_MaxLength;
        private int m_Count;

        public ArraySegmentEx(T[] array, int lowerBound, int maxLength)
        {
            m_Array = array;
            m_LowerBound = lowerBound;
            m_MaxLength = maxLength;
            m_Count = maxLength;
        }

        public T[] InnerArray()
        {
            return m_Array;
        }

        public int InnerLowerBound
        {
            get { return m_LowerBound; }
        }

        /// <summary>Elements in use.</summary>
        public int Count
        {
            get { return m_Count; }
        }

        public int Length
        {
            get { return m_Count; }
        }

        /// <summary>Elements the segment can hold without a new backing array.</summary>
        public int MaxLength
        {
            get { return m_MaxLength; }
        }

        /// <summary>Sets the elements in use; beyond MaxLength a larger backing array takes the data.</summary>
        public void Resize(int length)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException("length");
            if (length > m_MaxLength)
            {
                T[] larger = new T[length];
                Array.Copy(m_Array, m_LowerBound, larger, 0, m_Count);
                m_Array = larger;
                m_LowerBound = 0;
                m_MaxLength = length;
            }
            m_Count = length;
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= m_Count)
                    throw new IndexOutOfRangeException();
                return m_Array[m_LowerBound + index];
            }
            set
            {
                if (index < 0 || index >= m_Count)
                    throw new IndexOutOfRangeException();
                m_Array[m_LowerBound + index] = value;
            }
        }
    }
}
