// Stand-in for the framework's abort handler of one parallel worker (outside HADS): an abort
// handler of its own, so that parallel waits do not take each other's abort signal, which is
// aborted whenever the handler it was made from is. Disposing it stops following that handler.
using System;
using System.Threading;

namespace Agilent.Physics
{
    public class ParallelAbortHandler : AbortHandler, IDisposable
    {
        private readonly AbortHandler m_Parent;
        private readonly RegisteredWaitHandle m_Follow;

        public ParallelAbortHandler(AbortHandler parent)
        {
            m_Parent = parent;
            bool aborted = false;
            AutoResetEvent parentEvent = parent.getAbortEvent(ref aborted);
            AutoResetEvent ownEvent = getAbortEvent(ref aborted);
            m_Follow = ThreadPool.RegisterWaitForSingleObject(parentEvent, delegate
            {
                // Waiting took the parent's signal; it is given back, so the parent stays aborted.
                parentEvent.Set();
                ownEvent.Set();
            }, null, Timeout.Infinite, true);
            parent.releaseAbortEvent();
        }

        public void Dispose()
        {
            m_Follow.Unregister(null);
        }
    }
}
