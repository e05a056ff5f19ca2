using System.Collections.Generic;

namespace PLCcom
{
    /// <summary>
    /// The log entries an operation result collects.
    /// </summary>
    internal class DiagnosticLog
    {
        private List<LogEntry> entries = new List<LogEntry>();

        internal void addEntry(LogEntry entry)
        {
            lock (entries)
            {
                entries.Add(entry);
            }
        }

        /// <summary>
        /// Returns the live list.
        /// </summary>
        internal List<LogEntry> getEntries()
        {
            return entries;
        }

        /// <summary>
        /// Returns a copy of the entries collected so far.
        /// </summary>
        internal List<LogEntry> getCurrentContent()
        {
            lock (entries)
            {
                return new List<LogEntry>(entries);
            }
        }
    }
}
