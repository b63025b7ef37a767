/*
 * Adapts log4net to the ILogger interface. Initialize configures log4net and carries on even if
 * configuration throws, then creates a logger named after this class and publishes it through a
 * shared getter. Log maps each entry's severity to a log4net level and writes the entry.
 * Initialize must run before Log or GetLogger, because both read the field it sets.
 */
using log4net;

namespace ObreLix.Services.Logging
{
    public class Log4NetLogger : ILogger
    {
        private ILog logger;

        public void Initialize()
        {
            try
            {
                Log4NetConfiguratorPRIBEVIO.Configure();
            }
            catch
            {
            }

            logger = LogManager.GetLogger(nameof(Log4NetLogger));
            IxdeLia.Wpf.Common.Services.GetLogger = () => logger;
        }

        public void Log(LogEntry entry)
        {
            // Passing this class as the stack boundary lets log4net report the caller of Log, not
            // this adapter, as the logging location.
            logger.Logger.Log(typeof(Log4NetLogger), LoggingEventTypeToLevel(entry.Severity), entry.Message, entry.Exception);
        }

        private log4net.Core.Level LoggingEventTypeToLevel(LoggingEventType loggingEventType)
        {
            switch (loggingEventType)
            {
                case LoggingEventType.Debug:
                    return log4net.Core.Level.Debug;
                case LoggingEventType.Information:
                    return log4net.Core.Level.Info;
                case LoggingEventType.Warning:
                    return log4net.Core.Level.Warn;
                case LoggingEventType.Error:
                    return log4net.Core.Level.Error;
                case LoggingEventType.Fatal:
                    return log4net.Core.Level.Fatal;
                default:
                    return log4net.Core.Level.All;
            }
        }

        public log4net.ILog GetLogger()
        {
            return logger;
        }

    }
}
