// Stand-in for the framework's abort handler (outside framework, not part of HADS): an abort
// request is an event that waits can include; the host sets it.
using System;
using System.Threading;

namespace Agilent.Physics
{
    public class AbortHandler
    {
        private readonly AutoResetEvent m_AbortEvent = new AutoResetEvent(false);

        /// <summary>Whether the abort event is set; looking does not clear it.</summary>
        public bool abortRequested()
        {
            bool set = m_AbortEvent.WaitOne(0);
            if (set)
                m_AbortEvent.Set();
            return set;
        }

        public AutoResetEvent getAbortEvent(ref bool aborted)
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
