/*
 * Defines the logging contract: callers wrap a severity, a message and an optional exception in a
 * read-only LogEntry and pass it to ILogger.Log.
 */
using System;

namespace ObreLix.Services.Logging
{
    public interface ILogger
    {
        void Log(LogEntry entry);
    }

    public class LogEntry
    {
        public LoggingEventType Severity { get; }
        public string Message { get; }

        public Exception Exception { get; }

        public LogEntry(LoggingEventType severity, string msg, Exception ex = null)
        {
            Severity = severity;
            Message = msg;
            Exception = ex;
        }
    }
}
