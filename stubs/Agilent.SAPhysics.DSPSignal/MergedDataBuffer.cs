// Stand-in for the DSP signal library's merged data buffer (outside HADS): one array holding a
// sub-buffer of equal length per receiver, one after the other. ActiveBuffer and GetBuffer count
// the sub-buffers from 1; 0 selects none. ThreadBuffer is kept per thread, so parallel readers
// each write their own sub-buffer; a signal's Data gives the calling thread's sub-buffer, else the
// active one.
using System;
using System.Threading;

namespace Agilent.SAPhysics.DSPSignal
{
    public class MergedDataBuffer<T> : IMergedDataBuffer
    {
        private readonly T[] m_Buffer;
        private readonly DataBuffer<T>[] m_SubBuffers;

        public MergedDataBuffer(int pointsPerBuffer, int buffers)
        {
            m_Buffer = new T[pointsPerBuffer * buffers];
            m_SubBuffers = new DataBuffer<T>[buffers];
            for (int i = 0; i < buffers; i++)
                m_SubBuffers[i] = new DataBuffer<T>(m_Buffer, i * pointsPerBuffer, pointsPerBuffer);
        }

        public uint ActiveBuffer { get; set; }

        private readonly ThreadLocal<int> m_ThreadBuffer = new ThreadLocal<int>(() => -1);

        public int ThreadBuffer
        {
            get { return m_ThreadBuffer.Value; }
            set { m_ThreadBuffer.Value = value; }
        }

        /// <summary>The calling thread's sub-buffer, else the active one, else null.</summary>
        public IDataBuffer Current
        {
            get
            {
                int thread = ThreadBuffer;
                return (IDataBuffer)GetBuffer(thread > 0 ? (uint)thread : ActiveBuffer);
            }
        }

        /// <summary>The sub-buffer of the given number (from 1), or null for none.</summary>
        public object GetBuffer(uint index)
        {
            return (index >= 1 && index <= m_SubBuffers.Length) ? m_SubBuffers[index - 1] : null;
        }

        public Array Buffer
        {
            get { return m_Buffer; }
        }

        public int Offset
        {
            get { return 0; }
        }

        public int Length
        {
            get { return m_Buffer.Length; }
        }

        public DataType DataType
        {
            get { return m_SubBuffers[0].DataType; }
        }
    }
}
