// Stand-in for the native I/O wrapper's overlapped-I/O result (outside HADS), in the namespace the
// DMA driver imports: a request to the simulated driver that stays pending until its IOSession
// completes or cancels it; its wait handle is set once the device has answered.
using System;
using System.Threading;

namespace Agilent.Physics.NativeWrapper
{
    public class IOResult : IAsyncResult
    {
        internal readonly ManualResetEvent Done = new ManualResetEvent(false);
        internal SafePinnedObject Buffer;
        internal uint Count;
        internal bool Completed;

        /// <summary>True while the request waits for the device; EndIO finishes it.</summary>
        public bool IOPending
        {
            get { return !Completed; }
        }

        /// <summary>0 on success, else the Win32 error of the request.</summary>
        public int ErrorCode { get; internal set; }

        public uint NumBytesTransferred { get; internal set; }

        public bool IsCompleted
        {
            get { return Completed; }
        }

        /// <summary>Requests to the simulated driver are overlapped: none completes in the call.</summary>
        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return Done; }
        }

        public object AsyncState
        {
            get { return null; }
        }
    }
}
