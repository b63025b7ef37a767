namespace IxdeLia.WorkbookScanner.Core.Logging.Interfaces
{
    /// <summary>
    /// Generic logging abstraction.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Log the given LogEntry.
        /// </summary>
        void Log(LogEntry entry);
    }
}
