/*
 * Adapts the scanner's ILogger to log4net. Initialize configures the repository, carries on if
 * configuration throws, fetches one named logger and shares it through Services.GetLogger; Log
 * then maps each entry's severity to a log4net level.
 */
using System;
using IxdeLia.Wpf.Common;
using IxdeLia.WorkbookScanner.Core.Logging.Interfaces;
using log4net;
using log4net.Core;
using ILogger = IxdeLia.WorkbookScanner.Core.Logging.Interfaces.ILogger;

namespace IxdeLia.WorkbookScanner.Core.Logging.Implementations
{
    public class Log4NetLogger : ILogger
    {
        private ILog logger;

        public void Initialize()
        {
            try
            {
                Log4NetConfigurator.Configure();
            }
            catch
            {
                // Don't crash on logging failure
            }
            logger = LogManager.GetLogger("Log4NetLogger");

            Services.GetLogger = () => logger;
        }

        /// <summary>
        /// Depends on Initialize having run first, since logger is only assigned there.
        /// </summary>
        public void Log(LogEntry entry)
        {
            logger.Logger.Log(typeof(Log4NetLogger),
                              LoggingEventTypeToLevel(entry.Severity),
                              entry.Message,
                              entry.Exception);
        }

        /// <summary>
        /// Any value outside the five known severities maps to Level.All.
        /// </summary>
        private static Level LoggingEventTypeToLevel(LoggingEventType loggingEventType)
        {
            return loggingEventType switch
            {
                LoggingEventType.Debug => Level.Debug,
                LoggingEventType.Information => Level.Info,
                LoggingEventType.Warning => Level.Warn,
                LoggingEventType.Error => Level.Error,
                LoggingEventType.Fatal => Level.Fatal,
                _ => Level.All
            };
        }
    }
}
