// Stand-in for the framework's trace log (outside framework, not part of HADS): writes to the
// System.Diagnostics trace listeners.
using System.Diagnostics;

namespace Agilent.Physics.Logging
{
    public static class PhysicsTrace
    {
        private static readonly TraceSource m_Source = new TraceSource("HADS", SourceLevels.All);

        /// <summary>How much detail the host wants traced (Off by default).</summary>
        public static SourceLevels TraceLevel { get; set; }

        /// <summary>
        /// The trace level as a number, higher for more detail: Off 0, Critical 1, Error 2,
        /// Warning 3, Information 4, Verbose 5, anything beyond (activity tracing, All) 6.
        /// </summary>
        public static int ConvertTraceLevelToInt(SourceLevels traceLevel)
        {
            switch (traceLevel)
            {
                case SourceLevels.Off: return 0;
                case SourceLevels.Critical: return 1;
                case SourceLevels.Error: return 2;
                case SourceLevels.Warning: return 3;
                case SourceLevels.Information: return 4;
                case SourceLevels.Verbose: return 5;
                default: return 6;
            }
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

        /// <summary>
        /// Posts a message to the instrument's event log; here it goes to the trace listeners as
        /// an event of the same severity.
        /// </summary>
        public static void PostToLog(EventLogEntryType entryType, string message)
        {
            TraceEventType eventType = TraceEventType.Information;
            if (EventLogEntryType.Error == entryType)
                eventType = TraceEventType.Error;
            else if (EventLogEntryType.Warning == entryType)
                eventType = TraceEventType.Warning;
            m_Source.TraceEvent(eventType, 0, message);
        }
    }
}
