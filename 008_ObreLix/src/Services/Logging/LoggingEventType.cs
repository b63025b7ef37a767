namespace ObreLix.Services.Logging
{
    /// <summary>
    /// Severity of a log entry, from least to most severe.
    /// </summary>
    public enum LoggingEventType
    {
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
