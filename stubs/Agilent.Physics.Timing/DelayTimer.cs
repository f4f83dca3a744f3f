// Stand-in for the framework's delay timer (outside framework, not part of HADS): a deadline set in
// seconds from now.
using System.Diagnostics;

namespace Agilent.Physics.Timing
{
    public class DelayTimer
    {
        private readonly Stopwatch m_Clock = Stopwatch.StartNew();
        private double m_DeadlineSec;

        public DelayTimer()
        {
        }

        public DelayTimer(double delaySec)
        {
            SetDelay(delaySec);
        }

        public void SetDelay(double delaySec)
        {
            m_DeadlineSec = m_Clock.Elapsed.TotalSeconds + delaySec;
        }

        public bool DelayDone()
        {
            return TimeLeft() <= 0.0;
        }

        /// <summary>Seconds until the deadline, never below zero.</summary>
        public double TimeLeft()
        {
            double left = m_DeadlineSec - m_Clock.Elapsed.TotalSeconds;
            return left > 0.0 ? left : 0.0;
        }
    }
}
