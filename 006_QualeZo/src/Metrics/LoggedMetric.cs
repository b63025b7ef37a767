/*
 * Read-only holders for logged metrics: LoggedMetric keeps one Log call's time, type, count and
 * metadata, and LoggedWorkbookMetric pairs it with a workbook id so one collection can hold
 * entries for every workbook.
 */
using System.Collections.Generic;
namespace QualeZo.Metrics
{
    public class LoggedWorkbookMetric
    {
        public string WorkbookId { get; }
        public LoggedMetric Metric { get; }
        public LoggedWorkbookMetric(string workbookId, LoggedMetric metric)
        {
            WorkbookId = workbookId;
            Metric = metric;
        }
    }
    public class LoggedMetric
    {
        public System.DateTime Timestamp { get; }
        public MetricType MetricType { get; }
        public int Count { get; }
        public Dictionary<string, string> Metadata { get; }
        public LoggedMetric(System.DateTime timestamp, MetricType metricType, int count, Dictionary<string, string> metadata)
        {
            Timestamp = timestamp;
            MetricType = metricType;
            Count = count;
            // This stores the dictionary reference it was given, so later changes the caller makes
            // to that dictionary show through here.
            Metadata = metadata;
        }
    }

}
