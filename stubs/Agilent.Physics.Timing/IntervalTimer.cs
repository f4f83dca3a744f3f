// Stand-in for the timing library's interval timer (outside HADS): a timer of a fixed interval,
// in milliseconds, that runs while enabled. Wait blocks until the running interval has passed
// (and at least the given seconds), or until the abort handle is set or the wait's own time
// limit (ms, Timeout.Infinite for none) runs out; with restart the next interval starts then.
using System;
using System.Diagnostics;
using System.Threading;

namespace Agilent.Physics.Timing
{
    public class IntervalTimer : IDisposable
    {
        private readonly double m_IntervalMs;
        private readonly Stopwatch m_Clock = new Stopwatch();
        private readonly ManualResetEvent m_Disposed = new ManualResetEvent(false);

        public IntervalTimer(double intervalMs)
        {
            m_IntervalMs = Math.Max(0.0, intervalMs);
        }

        /// <summary>True runs the timer; the interval starts when it is enabled.</summary>
        public bool Enabled
        {
            get { return m_Clock.IsRunning; }
            set
            {
                if (value && !m_Clock.IsRunning)
                    m_Clock.Restart();
                else if (!value)
                    m_Clock.Stop();
            }
        }

        /// <summary>True once the interval (and the least time) has passed; false on an abort or time-out.</summary>
        public bool Wait(double minimumSeconds, int msTimeout, WaitHandle abortHandle, bool restart)
        {
            double waitMs = Math.Max(m_IntervalMs - m_Clock.Elapsed.TotalMilliseconds, minimumSeconds * 1000.0);
            bool limited = msTimeout != Timeout.Infinite && msTimeout < waitMs;
            int ms = (int)Math.Ceiling(Math.Max(0.0, limited ? msTimeout : waitMs));
            WaitHandle[] handles = (abortHandle != null) ? new WaitHandle[] { m_Disposed, abortHandle } : new WaitHandle[] { m_Disposed };
            int woken = WaitHandle.WaitAny(handles, ms);
            // An auto-reset abort event gave its signal to this wait; it stays set for its owner.
            if (woken == 1 && abortHandle is EventWaitHandle)
                ((EventWaitHandle)abortHandle).Set();
            bool passed = woken == WaitHandle.WaitTimeout && !limited;
            if (passed && restart)
                m_Clock.Restart();
            return passed;
        }

        public bool Wait(double minimumSeconds, int msTimeout, bool restart)
        {
            return Wait(minimumSeconds, msTimeout, null, restart);
        }

        public void Dispose()
        {
            m_Clock.Stop();
            m_Disposed.Set();
        }
    }
}
