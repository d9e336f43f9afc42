// Stand-in for the Windows Event Log, which machines off Windows lack. It has only the members that
// WindowsEventLogLogger calls: it keeps the event sources created in this process and writes each
// entry to standard output as one line that names the log, the source and the entry type, then the
// message.
using System.Collections.Concurrent;

namespace System.Diagnostics
{
    /// <summary>
    /// The type of an event log entry, with the values Windows gives them.
    /// </summary>
    public enum EventLogEntryType
    {
        Error = 1,
        Warning = 2,
        Information = 4
    }

    /// <summary>
    /// One event log, written to standard output.
    /// </summary>
    public class EventLog : IDisposable
    {
        private static readonly ConcurrentDictionary<string, string> Sources = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private readonly string _logName;

        public EventLog(string logName)
        {
            _logName = logName;
        }

        /// <summary>
        /// The source that entries are written under.
        /// </summary>
        public string Source { get; set; } = string.Empty;

        /// <summary>
        /// True when the source was created in this process, under any log.
        /// </summary>
        public static bool SourceExists(string source)
        {
            return Sources.ContainsKey(source);
        }

        /// <summary>
        /// Registers the source under the log.
        /// </summary>
        public static void CreateEventSource(string source, string logName)
        {
            if (string.IsNullOrEmpty(source))
            {
                throw new ArgumentException("The source name must not be empty.", nameof(source));
            }
            if (!Sources.TryAdd(source, logName))
            {
                throw new ArgumentException($"Source {source} already exists on this computer.", nameof(source));
            }
        }

        /// <summary>
        /// Writes the entry as one line on standard output.
        /// </summary>
        public void WriteEntry(string message, EventLogEntryType type)
        {
            Console.WriteLine($"[EventLog] log={_logName} source={Source} type={type}: {message}");
        }

        public void Dispose()
        {
        }
    }
}
