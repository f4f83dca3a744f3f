using System.Diagnostics;

namespace HADS
{
    /// <summary>
    /// Free-running 10 MHz time base: TimeBaseCount counts TimeBaseFreq ticks a second from the
    /// moment the process first reads it.
    /// </summary>
    public static class TimeBase
    {
        private static readonly Stopwatch m_Clock = Stopwatch.StartNew();

        /// <summary>Counts per second.</summary>
        public const long TimeBaseFreq = 10000000;

        /// <summary>Counts since the time base started (one count is 100 ns).</summary>
        public static long TimeBaseCount
        {
            get { return m_Clock.Elapsed.Ticks; }
        }
    }
}
