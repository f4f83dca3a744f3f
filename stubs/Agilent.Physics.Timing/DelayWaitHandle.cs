// Stand-in for the timing library's delay wait handle (outside HADS): a manual-reset wait handle
// that becomes signalled once the given seconds have passed (or at once when made signalled), so
// it can stand as the abort event that puts a time limit on a wait. Made with an abort event, it
// is also signalled as soon as that event is (which stays set for its other waiters), and
// TimeRemainingMs tells how much of the time is left for the waits it limits.
using System;
using System.Threading;

namespace Agilent.Physics.Timing
{
    public class DelayWaitHandle : EventWaitHandle
    {
        private readonly Timer m_Timer;

        public DelayWaitHandle(bool initialState, double seconds)
            : base(initialState, EventResetMode.ManualReset)
        {
            m_Due = Environment.TickCount64 + (long)Math.Max(0.0, seconds * 1000.0);
            m_Timer = new Timer(delegate { Set(); }, null, (long)Math.Max(0.0, seconds * 1000.0), Timeout.Infinite);
        }

        protected override void Dispose(bool explicitDisposing)
        {
            if (explicitDisposing)
                m_Timer.Dispose();
            if (explicitDisposing && m_Linked != null)
                m_Linked.Unregister(null);
            base.Dispose(explicitDisposing);
        }

        private readonly long m_Due;
        private RegisteredWaitHandle m_Linked;

        /// <summary>Signalled after the seconds, or earlier when the abort event is set.</summary>
        public DelayWaitHandle(double seconds, EventWaitHandle abortEvent)
            : this(false, seconds)
        {
            if (abortEvent == null)
                return;
            m_Linked = ThreadPool.RegisterWaitForSingleObject(abortEvent, delegate(object state, bool timedOut)
            {
                // The wait took an auto-reset abort event's signal; give it back to its owner.
                abortEvent.Set();
                Set();
            }, null, Timeout.Infinite, true);
            // Once the time is up the abort event is no longer watched.
            ThreadPool.RegisterWaitForSingleObject(this, delegate { m_Linked.Unregister(null); }, null, Timeout.Infinite, true);
        }

        /// <summary>Milliseconds left until the handle is signalled (0 once it is).</summary>
        public int TimeRemainingMs
        {
            get
            {
                if (WaitOne(0))
                    return 0;
                return (int)Math.Max(0L, m_Due - Environment.TickCount64);
            }
        }
    }
}
