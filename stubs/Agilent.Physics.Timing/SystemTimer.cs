// Stand-in for the framework's system timer (outside framework, not part of HADS).
using System;
using System.Diagnostics;
using System.Threading;

namespace Agilent.Physics.Timing
{
    public static class SystemTimer
    {
        /// <summary>Blocks the calling thread for at least the given number of seconds.</summary>
        public static void Tarry(double seconds)
        {
            if (seconds > 0)
            {
                // Thread.Sleep drops the fraction of a millisecond, so the rest is waited out on
                // the clock.
                Stopwatch clock = Stopwatch.StartNew();
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
                while (clock.Elapsed.TotalSeconds < seconds)
                    Thread.Yield();
            }
        }
    }
}
