// Stand-in for Log4ALA.Log4ALAAppender (NuGet Log4ALA, not served). Azure Log Analytics cannot be
// reached from here: this appender takes the events (after its filters and layout) and sends them
// nowhere; it only notes each dropped message in log4net's internal debug log.
using log4net.Appender;
using log4net.Core;
using log4net.Util;

namespace Log4ALA
{
    public class Log4ALAAppender : AppenderSkeleton
    {
        public string WorkspaceId { get; set; }

        public string SharedKey { get; set; }

        public string LogType { get; set; }

        /// <summary>
        /// Closes the appender; nothing is queued, so nothing is left to flush.
        /// </summary>
        public void ForceClose()
        {
            Close();
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            var message = Layout != null ? RenderLoggingEvent(loggingEvent) : loggingEvent.RenderedMessage;
            LogLog.Debug(typeof(Log4ALAAppender), $"Log4ALAAppender [{Name}] not sent ({LogType}): {message}");
        }
    }
}
