using System.Collections.Generic;

namespace QualeZo.Metrics
{
    /// <summary>
    /// Like IMetricAggregator.Log, but without a workbook id parameter.
    /// </summary>
    public interface IWorkbookMetricAggregator
    {
        void Log(MetricType metric, int count, Dictionary<string, string> metadata = null);
    }
}
