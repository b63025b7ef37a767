using System;
using log4net.Core;
using log4net.Repository;
using log4net.Appender;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using log4net.Repository.Hierarchy;
using System.Management;
using Microsoft.Win32;

namespace ObreLix
{
    /// <summary>
    /// Forwards every event with a prefix holding version, hashed user, OS, machine, company and a
    /// merged stack trace, so cloud entries can be grouped without the caller adding them.
    /// </summary>
    public class PrepareMessageForAzureAppenderPRIBEVIO : ForwardingAppender
    {
        /// <summary>
        /// Process-wide flag copied into every forwarded message as anyWorkbookDisposed.
        /// </summary>
        public static Boolean AnyWorkbookDisposed { get; set; }
        private readonly FieldInfo dataField;
        private readonly FieldInfo callerStackBoundaryDeclaringTypeField;
        private readonly FieldInfo thrownExceptionField;
        private readonly FieldInfo repositoryField;
        private String? hashedId;
        private String? pribevioAppVersion;
        private String? windowsVersion;
        private String? machineId;
        private String? company;

        public PrepareMessageForAzureAppenderPRIBEVIO(String _company)
        {
            company = _company;
            // These private LoggingEvent fields are read by reflection so the rebuilt event keeps
            // the original logger, level, boundary type and repository; if a log4net update
            // renames one, GetField returns null and Append falls into its catch.
            dataField = typeof(LoggingEvent).GetField("m_data", BindingFlags.Instance | BindingFlags.NonPublic);
            callerStackBoundaryDeclaringTypeField = typeof(LoggingEvent).GetField("m_callerStackBoundaryDeclaringType", BindingFlags.Instance | BindingFlags.NonPublic);
            thrownExceptionField = typeof(LoggingEvent).GetField("m_thrownException", BindingFlags.Instance | BindingFlags.NonPublic);
            repositoryField = typeof(LoggingEvent).GetField("m_repository", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            try
            {
                // Read before the event is rebuilt, so the prefix goes in front of the text the
                // caller logged.
                string originalMessage = loggingEvent.RenderedMessage;
                LoggingEventData data = (LoggingEventData)dataField.GetValue(loggingEvent);
                Exception? ex = (Exception?)thrownExceptionField.GetValue(loggingEvent);
                string modifiedMessage = GetModifiedMessage(originalMessage, ex);
                Type? callerStackBoundaryDeclaringType = (Type?)callerStackBoundaryDeclaringTypeField.GetValue(loggingEvent);
                ILoggerRepository? repository = (ILoggerRepository?)repositoryField.GetValue(loggingEvent);
                LoggingEvent modifiedLoggingEvent = new LoggingEvent(callerStackBoundaryDeclaringType, repository, data.LoggerName, data.Level, modifiedMessage, ex);
                base.Append(modifiedLoggingEvent);
            }
            catch (Exception ex)
            {
                // A failure here sends a bare event carrying only the error text, so the original
                // message is lost but the forwarder never throws back into the logger.
                base.Append(new LoggingEvent(new LoggingEventData { Message = "Error editing logging event: " + ex.Message }));
            }
        }

        private static string GetOSInfo()
        {
            string os = "";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    ManagementObjectCollection information = searcher.Get();
                    if (information != null)
                    {
                        // Only the last row returned is kept; Win32_OperatingSystem usually
                        // returns one.
                        foreach (ManagementObject obj in information)
                        {
                            os = obj["Caption"].ToString() + " - " + obj["OSArchitecture"].ToString();
                        }
                    }
                    // Both replacements only affect captions that contain these NT build strings.
                    os = os.Replace("NT 5.1.2600", "XP");
                    os = os.Replace("NT 5.2.3790", "Server 2003");
                    return os;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static string GetMachineName()
        {
            try
            {
                string machineName;
                try
                {
                    // The Windows ProductId stands in for a machine id; a missing key yields the
                    // default empty string, so the machine name is used only when the read throws.
                    machineName = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductId", "");
                }
                catch (Exception e)
                {
                    machineName = System.Environment.MachineName;
                }

                string userEnvironmentName;
                try
                {
                    var environment_client_name = System.Environment.GetEnvironmentVariable("CLIENTNAME");

                    // CLIENTNAME is present in remote sessions, so the remote client is appended,
                    // for example "ID/LAPTOP1"; without it nothing is appended.
                    userEnvironmentName = !String.IsNullOrEmpty(environment_client_name) ? "/" + environment_client_name : "";

                }
                catch (Exception e)
                {
                    userEnvironmentName = "";
                }

                return machineName + userEnvironmentName;
            }
            catch (Exception e)
            {
                return "";
            }
        }

        private string GetModifiedMessage(string originalMessage, Exception? ex)
        {
            try
            {
                // Each value is looked up once on first use and cached for the appender's
                // lifetime, so WMI and registry reads are not repeated per event.
                if (hashedId == null)
                {
                    hashedId = QualeZo.Utils.Util.GetHashedId();
                }

                if (pribevioAppVersion == null)
                {
                    pribevioAppVersion = App.AppVersion;
                }

                if (windowsVersion == null)
                {
                    windowsVersion = GetOSInfo();
                }

                if (machineId == null)
                {
                    machineId = GetMachineName();
                }

                if (company == null)
                {
                    company = "";
                }

                var fullStackTrace = "";
                if (ex != null)
                {
                    // Skips this frame so the exception's own trace is followed by the frames that
                    // led to the log call.
                    var mostRecentFrame = new StackTrace(1, true);
                    var mostFramesBeginningFromHere = ex.StackTrace + mostRecentFrame.ToString();
                    // Duplicate lines are dropped and log4net and forwarder frames are filtered
                    // out so only application frames remain.
                    fullStackTrace = string.Join("\n", mostFramesBeginningFromHere.Split('\n').Distinct().Where(s => !s.Contains("log4net") && !s.Contains("PrepareMessageForAzureAppender")));
                }

                // Fields are written as key=value; with the original message last, so that message
                // may itself contain semicolons.
                return "version="
                + QualeZo.CoreGlobals.Version
                + ";user="
                + hashedId
                + ";excel="
                + pribevioAppVersion
                + ";windows="
                + windowsVersion
                + ";machine="
                + machineId
                + ";"
                + $"anyWorkbookDisposed={AnyWorkbookDisposed.ToString()};"
                + "company="
                + company
                + ";fullStackTrace="
                + fullStackTrace
                + ";"
                + originalMessage;
            }
            catch (Exception ex1)
            {
                // On failure the whole message is replaced by the error text, dropping the
                // original message.
                return ex1.Message;
            }
        }
    }
}
