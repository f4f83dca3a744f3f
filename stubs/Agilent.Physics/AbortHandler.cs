// Stand-in for the framework's abort handler (outside framework, not part of HADS): an abort
// request is an event that waits can include; the host sets it.
using System;
using System.Threading;

namespace Agilent.Physics
{
    public class AbortHandler
    {
        private readonly ManualResetEvent m_AbortEvent = new ManualResetEvent(false);

        public bool abortRequested()
        {
            return m_AbortEvent.WaitOne(0);
        }

        public WaitHandle getAbortEvent(ref bool aborted)
        {
            aborted = abortRequested();
            return m_AbortEvent;
        }

        public void releaseAbortEvent()
        {
        }

        /// <summary>The native handle of the abort event, for driver calls that wait on it.</summary>
        public IntPtr getAbortEventHandle(ref bool aborted)
        {
            aborted = abortRequested();
            return m_AbortEvent.SafeWaitHandle.DangerousGetHandle();
        }

        public void releaseAbortEventHandle()
        {
        }
    }
}
