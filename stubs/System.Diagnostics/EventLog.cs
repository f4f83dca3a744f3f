// Stand-in for the operating system's event log (System.Diagnostics.EventLog, outside HADS): the
// package of that name throws on every platform but one, so entries go to the trace listeners
// instead, tagged with the log, the source and the entry type.
namespace System.Diagnostics
{
    public class EventLog
    {
        /// <summary>Name the entries are written under.</summary>
        public string Source { get; set; }

        /// <summary>Name of the log the entries go to.</summary>
        public string Log { get; set; }

        public void WriteEntry(string message, EventLogEntryType type)
        {
            Trace.WriteLine(message, Log + "/" + Source + " " + type);
        }
    }
}
