using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace QualeZo.Metrics
{
    /// <summary>
    /// Timer-driven variant: no worker loop, every tick drains the bag on a thread-pool thread and
    /// posts it directly.
    /// </summary>
    public class TimerMetricAggregator : IMetricAggregator
    {
        private const string DEFAULT_WORKBOOK_ID = "Default-Workbook-Id";
        private const int AGGREGATION_INTERVAL_MS = 300_000;
        private const int SERVER_TIMEOUT_REGULAR_MS = 60_000;
        private const int SERVER_TIMEOUT_SHUTDOWN_MS = 5_000;
        private readonly Timer signalTimer;
        private bool ingestionStopped = false;
        private bool sendingUnlocked = false;
        private readonly object sendMetricsLock = new object();
        private readonly Guid sessionId = Guid.NewGuid();
        private readonly Services.Api.IMetricApiService metricApiService;
        private readonly System.Threading.CancellationToken cancellationToken;
        private sealed class MetricDict : Dictionary<string, List<LoggedMetric>> { }
        private ConcurrentBag<LoggedWorkbookMetric> loggedMetrics = new ConcurrentBag<LoggedWorkbookMetric>();
        /// <summary>
        /// Create an instance of the MetricAggregator
        /// </summary>
        /// <param name="metricApiService"></param>
        /// <param name="cancellationToken"></param>
        public TimerMetricAggregator(Services.Api.IMetricApiService metricApiService, CancellationToken cancellationToken)
        {
            this.metricApiService = metricApiService;
            this.cancellationToken = cancellationToken;
            //Create our delegate that will execute every 5 minutes
            this.signalTimer = new Timer(this.SendMetricsTimerCallbackAsync,
                null,
                AGGREGATION_INTERVAL_MS,
                AGGREGATION_INTERVAL_MS);
            cancellationToken.Register(() =>
            {
                // Only blocks new logs; entries already in the bag can still go out on a later
                // tick or flush.
                ingestionStopped = true;
            });
        }
        /// <summary>
        /// Logging a single metric, we use most the times to log a financial statement item
        /// </summary>
        /// <param name="metricType">What we can to log for example the export amount</param>
        /// <param name="count">The value to log</param>
        /// <param name="workbookId">The workbookId in which the item was logged</param> 
        /// <param name="metadata">Optional extra data sent along with the metric</param>
        public void Log(MetricType metricType, int count, string workbookId, Dictionary<string, string> metadata = null)
        {
            try
            {
                if (workbookId == null)
                {
                    workbookId = DEFAULT_WORKBOOK_ID;
                }
                if (ingestionStopped == false &&
                    // Only if it is one or higher
                    count > 0)
                {
                    var loggedMetric = new LoggedMetric(DateTime.Now, metricType, count, metadata);
                    var loggedWorkbookMetric = new LoggedWorkbookMetric(workbookId, loggedMetric);
                    loggedMetrics.Add(loggedWorkbookMetric);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Sends right away, but is still skipped until sending is unlocked.
        /// </summary>
        public async Task FlushAsync()
        {
            await SendMetricsAsync();
        }
        /// <summary>
        /// Unlock the sending of metrics to the metrics server
        /// After calling this function, metrics can be sent to the metrics server
        /// </summary>
        public void UnlockSending()
        {
            sendingUnlocked = true;
        }
        /// <summary>
        /// Stop collecting the metrics
        /// After calling this method we can't log any metrics anymore
        /// </summary>
        public void StopCollectingMetrics()
        {
            ingestionStopped = true;
            // Swapping the bag drops unsent entries; a send in progress may still put its failed
            // entries back into the new bag.
            loggedMetrics = new ConcurrentBag<LoggedWorkbookMetric>();
        }
        /// <summary>
        /// async void is needed for the timer callback; the catch keeps an exception from escaping
        /// onto the thread pool.
        /// </summary>
        private async void SendMetricsTimerCallbackAsync(object state)
        {
            try
            {
                await SendMetricsAsync();
            }
            catch (Exception ex)
            {
                CoreGlobals.Logger?.Error(nameof(SendMetricsTimerCallbackAsync), ex);
            }
        }
        private async Task SendMetricsAsync()
        {
            if (!sendingUnlocked)
            {
                return;
            }
            // this gets the logged metric that we want to send
            MetricDict metricsToSend = new MetricDict();
            // we keep the processed metrics in a backup in case we failed to send metrics later.
            ConcurrentBag<LoggedWorkbookMetric> backup = new ConcurrentBag<LoggedWorkbookMetric>();
            // this part is thread safe
            lock (sendMetricsLock)
            {
                while (loggedMetrics.TryTake(out var metric))
                {
                    backup.Add(metric);
                    metricsToSend.UpsertElement(metric.WorkbookId, metric.Metric);
                }
            }
            // An empty drain makes no server call.
            if (metricsToSend.Keys.Count > 0)
            {
                // On failure entries go back with their original timestamps, so a retry reports
                // when they happened, not when they were retried.
                if (!await PostMetricsAsync(metricsToSend))
                {
                    // if failed to send metrics we put them back from the backup to have another try when scheduled again.
                    while (backup.TryTake(out var metric))
                    {
                        loggedMetrics.Add(metric);
                    }
                }
            }
        }
        private async Task<bool> PostMetricsAsync(MetricDict metricsToSend)
        {
            var cts = new CancellationTokenSource();
            try
            {
                var sendMetricsTask = SendMetricsJson(metricsToSend, cts.Token);
                // The shorter limit applies once logging has stopped, so shutdown is not held up
                // by a slow server.
                int timeout = ingestionStopped ? SERVER_TIMEOUT_SHUTDOWN_MS : SERVER_TIMEOUT_REGULAR_MS;
                var completedTask = await Task.WhenAny(sendMetricsTask, Task.Delay(timeout, cts.Token));
                if (completedTask == sendMetricsTask)
                {
                    if (!sendMetricsTask.IsCompleted || sendMetricsTask.IsFaulted || !sendMetricsTask.Result)
                    {
                        CoreGlobals.Logger?.Error("Could not send metrics to the server, retrying later...");
                        return false;
                    }
                    return true;
                }
                else
                {
                    // On timeout the shared token cancels the pending send; its result, if any, is
                    // ignored and the batch counts as failed.
                    if (!cts.IsCancellationRequested)
                    {
                        cts.Cancel();
                    }
                    CoreGlobals.Logger?.Error("Could not send metrics to the server, retrying later...");
                    return false;
                }
            }
            finally
            {
                if (!cts.IsCancellationRequested)
                {
                    cts.Cancel();
                }
                cts.Dispose();
            }
        }
        private MetricsRequest GenerateMetricRequest(MetricDict metricsToSend)
        {
            var request = new MetricsRequest
            {
                version = "6.2.12",
                sessionId = this.sessionId.ToString(),
            };
            var requestMetrics = new List<MetricForRequest>();
            foreach (var (key, value) in metricsToSend)
            {
                var workbookId = key;
                foreach (var loggedMetric in value)
                {
                    var metric = new MetricForRequest
                    {
                        timestamp = new DateTimeOffset(loggedMetric.Timestamp).ToUnixTimeMilliseconds(),
                        workbookId = workbookId,
                        values = new Dictionary<string, int>
                        {
                            { Enum.GetName(typeof(MetricType), loggedMetric.MetricType), loggedMetric.Count }
                        },
                        metadata = loggedMetric.Metadata
                    };
                    requestMetrics.Add(metric);
                }
            }
            request.metrics = requestMetrics;
            return request;
        }
        private Task<bool> SendMetricsJson(MetricDict metricsToSend, CancellationToken token)
        {
            MetricsRequest data = GenerateMetricRequest(metricsToSend);
            return metricApiService.SendMetricsJson(data, token);
        }
    }
}
