// Stand-in for the timing library's delay wait handle (outside HADS): a manual-reset wait handle
// that becomes signalled once the given seconds have passed (or at once when made signalled), so
// it can stand as the abort event that puts a time limit on a wait.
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
            m_Timer = new Timer(delegate { Set(); }, null, (long)Math.Max(0.0, seconds * 1000.0), Timeout.Infinite);
        }

        protected override void Dispose(bool explicitDisposing)
        {
            if (explicitDisposing)
                m_Timer.Dispose();
            base.Dispose(explicitDisposing);
        }
    }
}
