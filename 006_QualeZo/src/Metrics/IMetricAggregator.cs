using System.Collections.Generic;
using System.Threading.Tasks;

namespace QualeZo.Metrics
{
    /// <summary>
    /// Interface for the IxdeLia onboard metric aggregator
    /// Used to keep metadata about document actions, in order to ultimately send that metadata to Azure.
    /// </summary>
    public interface IMetricAggregator
    {
        /// <summary>
        /// Every entry names its workbook explicitly. metadata is optional.
        /// Implementations ignore counts below 1 and group null workbook ids under a default key.
        /// </summary>
        void Log(MetricType metricType, int count, string workbookId, Dictionary<string, string> metadata = null);
        Task FlushAsync();
        void UnlockSending();
        void StopCollectingMetrics();
    }
}
