// Stand-in for the operating system's event-log entry type (System.Diagnostics.EventLogEntryType,
// outside HADS), with the values the operating system gives them.
namespace System.Diagnostics
{
    public enum EventLogEntryType
    {
        Error = 1,
        Warning = 2,
        Information = 4,
    }
}
