using System;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Util;
using Log4ALA;

namespace ObreLix
{
    /// <summary>
    /// Wires log4net in code: a size-rolled file and debug trace always, and the cloud workspace
    /// only after EnableAzureLogging adds the message-enriching forwarder.
    /// </summary>
    static class Log4NetConfiguratorPRIBEVIO
    {
        private static Log4ALAAppender Log4ALAAppender;
        private static PrepareMessageForAzureAppenderPRIBEVIO? _prepareAppenderPribevio;
        private static bool AzureLoggingActivated = false;
        public static void Configure()
        {
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
            string applicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            var loggerPatternLayout = new PatternLayout { ConversionPattern = "%date [%thread][%M %C] %level - %message%newline" };
            loggerPatternLayout.ActivateOptions();

            // Only Info through Fatal reach the cloud workspace; the file and trace appenders keep
            // every level.
            var logLevelFilter = new LevelRangeFilter { LevelMin = Level.Info, LevelMax = Level.Fatal };
            logLevelFilter.ActivateOptions();

            RollingFileAppender fileAppender = new RollingFileAppender
            {
                AppendToFile = true,
                File = applicationDataPath + @"\IxdeLia\pribevio\ObreLix-log.txt",
                Layout = loggerPatternLayout,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "50MB",
                RollingStyle = RollingFileAppender.RollingMode.Size,
                StaticLogFileName = true,
                Name = "RollingFileAppender"
            };
            fileAppender.ActivateOptions();
            hierarchy.Root.AddAppender(fileAppender);

            // Built and filtered here but never added to the root, so nothing reaches it until
            // EnableAzureLogging forwards to it.
            var azureAppender = new Log4ALAAppender()
            {
                Name = "AppLog",
                Layout = loggerPatternLayout,
                WorkspaceId = "00000000-0000-0000-0000-000000000000",
                SharedKey = "<shared-key>",
                LogType = "ObreLix"
            };
            Log4ALAAppender = azureAppender;
            Log4ALAAppender?.AddFilter(logLevelFilter);
            Log4ALAAppender?.ActivateOptions();

            TraceAppender traceAppender = new TraceAppender
            {
                Name = "TraceAppender",
                Layout = loggerPatternLayout
            };
            traceAppender.ActivateOptions();
            hierarchy.Root.AddAppender(traceAppender);
            hierarchy.Configured = true;

            // Null on first start, since EnableAzureLogging sets it; this only re-activates the
            // forwarder when Configure runs again.
            _prepareAppenderPribevio?.ActivateOptions();
        }

        public static void EnableAzureLogging(string companyName)
        {
            // A new forwarder is built on every call, but only the first one is attached; the flag
            // keeps later calls from adding a second root appender and sending each event twice.
            _prepareAppenderPribevio = new PrepareMessageForAzureAppenderPRIBEVIO(companyName)
            {
                Name = "PrepareMessageForAzureAppender"
            };

            if (!AzureLoggingActivated && _prepareAppenderPribevio != null)
            {
                _prepareAppenderPribevio.AddAppender(Log4ALAAppender);
                _prepareAppenderPribevio.ActivateOptions();
                ((Hierarchy)LogManager.GetRepository()).Root.AddAppender(_prepareAppenderPribevio);
                AzureLoggingActivated = true;
            }
        }

        public static void ForceClose()
        {
            // Only the cloud appender is force-closed here; the file and trace appenders stay
            // open.
            Log4ALAAppender?.ForceClose();
        }
    }
}
