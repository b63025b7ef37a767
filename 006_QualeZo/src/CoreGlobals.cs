/*
 * Holds process-wide settings in static properties that stay null or false until their setter
 * runs, so InitializeLogger and InitializeMetrics must be called before Logger or
 * MetricsAggregator are read. Each setter simply overwrites the previous value.
 */
using QualeZo.Metrics;
using log4net;

namespace QualeZo
{
    public static class CoreGlobals
    {
        public static ILog Logger { get; private set; } = null;
        public static IMetricAggregator MetricsAggregator { get; private set; } = null;
        public static bool DebugMode { get; private set; } = false;
        /// <summary>
        /// Version of this library, as stamped in its assembly.
        /// </summary>
        public static string Version { get; } = typeof(CoreGlobals).Assembly.GetName().Version?.ToString();

        public static void SetDebugMode(bool debugMode)
        {
            DebugMode = debugMode;
        }

        public static void InitializeLogger(ILog logger)
        {
            Logger = logger;
        }

        public static void InitializeMetrics(IMetricAggregator metricsAggregator)
        {
            MetricsAggregator = metricsAggregator;
        }
    }
}
