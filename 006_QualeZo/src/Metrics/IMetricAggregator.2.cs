using System.Collections.Generic;
using System.Threading.Tasks;

namespace QualeZo.Metrics
{
    /// <summary>
    /// Used to keep metadata about document actions, in order to ultimately send that metadata to Azure.
    /// </summary>
    public interface IMetricAggregator
    {
        /// <summary>
        /// Every entry names its workbook explicitly. metadata is optional.
        /// </summary>
        void Log(MetricType metricType, int count, string workbookId, Dictionary<string, string> metadata = null);
        void StopCollectingMetrics();
        void UnlockSending();
        Task FlushAsync();
    }
}
