// Stand-in for the native I/O wrapper's overlapped-I/O result (outside HADS): a transfer of the
// simulated driver that either completed at once or is still pending in its IOSession.
using System;

namespace NativeWrapper
{
    public class IOResult
    {
        internal bool Completed;
        internal SafePinnedObject PendingBuffer;
        internal uint PendingCount;
        internal IntPtr PendingPointer;
        internal HADS.SimulatedChannel Channel;

        /// <summary>True while the transfer waits for the device; EndIO finishes it.</summary>
        public bool IOPending
        {
            get { return !Completed; }
        }

        /// <summary>0 on success, else the Win32 error of the transfer.</summary>
        public int ErrorCode { get; internal set; }

        public uint NumBytesTransferred { get; internal set; }

        /// <summary>True when the transfer finished without error inside the Begin call.</summary>
        public bool CompletedSynchronously { get; internal set; }

        /// <summary>True once the transfer has finished (done, failed or cancelled).</summary>
        public bool IsCompleted
        {
            get { return Completed; }
        }

        private System.Threading.ManualResetEvent m_Done;

        /// <summary>Set once the transfer has finished.</summary>
        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (this)
                {
                    if (m_Done == null)
                        m_Done = new System.Threading.ManualResetEvent(Completed);
                    return m_Done;
                }
            }
        }

        /// <summary>Sets the wait handle of a transfer that has just finished.</summary>
        internal void Signal()
        {
            lock (this)
                if (m_Done != null)
                    m_Done.Set();
        }
    }
}
