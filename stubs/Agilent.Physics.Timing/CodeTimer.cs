// Stand-in for the framework's code timer (outside framework, not part of HADS): measures the
// seconds from Start to Stop.
using System.Diagnostics;

namespace Agilent.Physics.Timing
{
    public class CodeTimer
    {
        private readonly Stopwatch m_Clock = new Stopwatch();

        public void Start()
        {
            m_Clock.Restart();
        }

        /// <summary>Stops the timer and gives the seconds since Start.</summary>
        public double Stop()
        {
            m_Clock.Stop();
            return m_Clock.Elapsed.TotalSeconds;
        }
    }
}
