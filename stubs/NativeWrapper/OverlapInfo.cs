// Stand-in for the native I/O wrapper's typed overlapped-I/O context (outside HADS): the context
// plus the data buffer of the transfer, handed to the simulated driver as a SafePinnedObject.
namespace NativeWrapper
{
    public class OverlapInfo<T> : OverlapInfoBase
    {
        private T[] m_Data;
        private SafePinnedObject m_Pinned;

        public OverlapInfo()
        {
            WaitForCompletion = true;
        }

        /// <summary>True when the transfer is finished before the call returns; false leaves it running.</summary>
        public bool WaitForCompletion { get; set; }

        public T[] Data
        {
            get { return m_Data; }
        }

        public SafePinnedObject PinnedDataBuffer
        {
            get { return m_Pinned; }
        }

        /// <summary>Uses data from element offset on as the buffer of the next transfer.</summary>
        public void SetupBuffer(T[] data, int offset)
        {
            m_Data = data;
            m_Pinned = new SafePinnedObject(data, data == null ? 0 : data.Length, offset);
        }

        public void CleanupBuffer()
        {
            m_Pinned = null;
        }
    }
}
