// Stand-in for the framework's call-stack profiling timer (outside framework, not part of HADS):
// adds up the seconds spent between StartSegment and StopSegment of each named segment.
using System.Collections.Generic;
using System.Diagnostics;

namespace Agilent.Physics.Timing
{
    public static class CallStackTimer
    {
        private static readonly Dictionary<string, Stopwatch> sm_Segments = new Dictionary<string, Stopwatch>();

        public static void StartSegment(string name)
        {
            lock (sm_Segments)
            {
                Stopwatch clock;
                if (!sm_Segments.TryGetValue(name, out clock))
                {
                    clock = new Stopwatch();
                    sm_Segments[name] = clock;
                }
                clock.Start();
            }
        }

        public static void StopSegment(string name)
        {
            lock (sm_Segments)
            {
                Stopwatch clock;
                if (sm_Segments.TryGetValue(name, out clock))
                {
                    clock.Stop();
                }
            }
        }
    }
}
