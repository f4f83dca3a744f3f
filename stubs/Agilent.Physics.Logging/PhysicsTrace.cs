// Stand-in for the framework's trace log (outside framework, not part of HADS): writes to the
// System.Diagnostics trace listeners.
using System.Diagnostics;

namespace Agilent.Physics.Logging
{
    public static class PhysicsTrace
    {
        private static readonly TraceSource m_Source = new TraceSource("HADS", SourceLevels.All);

        /// <summary>How much detail the host wants traced, 0 for the least.</summary>
        public static int TraceLevel { get; set; }

        /// <summary>The trace level as a number, higher for more detail.</summary>
        public static int ConvertTraceLevelToInt(int traceLevel)
        {
            return traceLevel;
        }

        public static void Trace(TraceEventType eventType, string message)
        {
            m_Source.TraceEvent(eventType, 0, message);
        }

        /// <summary>Traces an exception caught at the named place.</summary>
        public static void TraceException(string where, System.Exception exception)
        {
            m_Source.TraceEvent(TraceEventType.Error, 0, where + ": " + exception);
        }
    }
}
