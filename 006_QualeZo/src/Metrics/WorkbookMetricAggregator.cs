/*
 * Logs metrics for one workbook by forwarding each call to the global aggregator with the id its
 * provider reports.
 */
using QualeZo.Interfaces;
using System.Collections.Generic;
namespace QualeZo.Metrics
{
    public class WorkbookMetricAggregator : IWorkbookMetricAggregator
    {
        private readonly IHaveWorkbookInfo workbookIdProvider;
        public WorkbookMetricAggregator(IHaveWorkbookInfo workbookIdProvider)
        {
            this.workbookIdProvider = workbookIdProvider;
        }
        public void Log(MetricType metric, int count, Dictionary<string, string> metadata = null)
        {
            // Does nothing when CoreGlobals.MetricsAggregator is null; the workbook id is read
            // fresh on each call.
            CoreGlobals.MetricsAggregator?.Log(metric, count, workbookIdProvider.WorkbookId, metadata);
        }
    }
}
