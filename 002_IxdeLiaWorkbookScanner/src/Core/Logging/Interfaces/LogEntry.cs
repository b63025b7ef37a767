using System;

namespace IxdeLia.WorkbookScanner.Core.Logging.Interfaces
{
    /// <summary>
    /// Represents a single event to be logged, with its severity, message and optional exception.
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Returns the severity level of the event this LogEntry represents.
        /// </summary>
        public LoggingEventType Severity { get; }

        /// <summary>
        /// Returns the message of the event this LogEntry represents.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Returns the exception associated with the event this LogEntry represents.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Exception is null when the event has none; the entry cannot change after construction.
        /// </summary>
        public LogEntry(LoggingEventType severity, string message, Exception exception = null)
        {
            Severity = severity;
            Message = message;
            Exception = exception;
        }
    }
}
