// Stand-in for the DSP signal library's typed data buffer (outside HADS): Length elements of an
// array starting at Offset.
using System;

namespace Agilent.SAPhysics.DSPSignal
{
    public class DataBuffer<T> : IDataBuffer
    {
        private T[] m_Buffer;
        private int m_Offset;
        private int m_Length;

        public DataBuffer(T[] buffer, int offset, int length)
        {
            m_Buffer = buffer;
            m_Offset = offset;
            m_Length = length;
        }

        public Array Buffer
        {
            get { return m_Buffer; }
        }

        public int Offset
        {
            get { return m_Offset; }
        }

        /// <summary>Points in use; at most the room left in the backing array.</summary>
        public int Length
        {
            get { return m_Length; }
            set
            {
                if (value < 0 || m_Offset + value > m_Buffer.Length)
                    throw new ArgumentOutOfRangeException("value");
                m_Length = value;
            }
        }

        public DataType DataType
        {
            get
            {
                if (typeof(T) == typeof(float))
                    return DataType.Single;
                if (typeof(T) == typeof(int))
                    return DataType.Int32;
                return DataType.Double;
            }
        }

        public T this[int index]
        {
            get { return m_Buffer[m_Offset + index]; }
            set { m_Buffer[m_Offset + index] = value; }
        }
    }
}
