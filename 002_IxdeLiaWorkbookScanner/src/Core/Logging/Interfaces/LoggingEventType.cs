namespace IxdeLia.WorkbookScanner.Core.Logging.Interfaces
{
    /// <summary>
    /// Used for logging to determine the severity of the event.
    /// </summary>
    public enum LoggingEventType
    {
        /// <summary>
        /// Log4NetLogger maps each value one-to-one onto a log4net level.
        /// </summary>
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
