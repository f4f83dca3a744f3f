// Stand-in for the framework's system timer (outside framework, not part of HADS).
using System;
using System.Threading;

namespace Agilent.Physics.Timing
{
    public static class SystemTimer
    {
        /// <summary>Blocks the calling thread for the given number of seconds.</summary>
        public static void Tarry(double seconds)
        {
            if (seconds > 0)
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
        }
    }
}
