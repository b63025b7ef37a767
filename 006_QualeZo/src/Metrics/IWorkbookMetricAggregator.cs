using System.Collections.Generic;
namespace QualeZo.Metrics
{
    /// <summary>
    /// Workbook specific interface for the IxdeLia onboard metric aggregator
    /// All metrics logged, using this interface, will be sent with the workbookId for this workbook
    /// </summary>
    public interface IWorkbookMetricAggregator
    {
        /// <summary>
        /// Logging a single metric, for example financial statement item
        /// Like IMetricAggregator.Log, but without a workbook id parameter.
        /// </summary>
        /// <param name="metric">What we can to log for example the export amount</param>
        /// <param name="count">The value to log</param>
        /// <param name="metadata">Optional extra data sent along with the metric</param>
        void Log(MetricType metric, int count, Dictionary<string, string> metadata = null);
    }
}
