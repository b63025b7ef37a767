/*
 * Sets up log4net in code: one pattern layout feeds both a size-rolling file under the roaming
 * application data folder and a trace appender, and both are attached to the root logger. Each
 * component needs ActivateOptions after its properties are set and before it is used, and the
 * repository is marked configured last.
 */
using System;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace IxdeLia.WorkbookScanner.Core.Logging.Implementations
{
    internal static class Log4NetConfigurator
    {
        /// <summary>
        /// Set up configuration for log4net.
        /// Utility class to configure both the RollingFileAppender as well as the TraceAppender programmatically.
        /// This Configure method is invoked by Log4NetLogger Initialize method.
        /// </summary>
        public static void Configure()
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            var applicationDataPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            // %M and %C add the method and class of the logging call, located through the type
            // Log4NetLogger passes to Log.
            PatternLayout patternLayout = new PatternLayout
            {
                ConversionPattern = "%date [%thread][%M %C] %level - %message%newline",
            };
            patternLayout.ActivateOptions();

            LevelRangeFilter filter = new()
            {
                LevelMin = Level.Info,
                LevelMax = Level.Fatal
            };
            filter.ActivateOptions();

            // Rolls over at 50MB and keeps up to 5 older files; StaticLogFileName keeps writing to
            // the same name and renames the backups.
            RollingFileAppender roller = new RollingFileAppender
            {
                AppendToFile = true,
                File = $@"{applicationDataPath}\IxdeLia\WorkbookScanner\IxdeLiaWorkbookScanner-log.txt",
                Layout = patternLayout,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "50MB",
                RollingStyle = RollingFileAppender.RollingMode.Size,
                StaticLogFileName = true,
                Name = "RollingFileAppender",
            };

            roller.ActivateOptions();
            hierarchy.Root.AddAppender(roller);

            TraceAppender tracer = new TraceAppender
            {
                Name = "TraceAppender",
                Layout = patternLayout
            };
            tracer.ActivateOptions();
            hierarchy.Root.AddAppender(tracer);
            hierarchy.Configured = true;
        }
    }
}
