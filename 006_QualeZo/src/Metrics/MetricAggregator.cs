/*
 * Collects metric counts from any thread and posts them in batches from one long-running loop. Log
 * drops each entry into a concurrent bag and signals an auto-reset event, and the loop drains the
 * bag one entry per pass into a per-workbook dictionary for the current interval. A second task
 * raises a flag every five minutes. The loop then closes the interval into a completed list and,
 * once UnlockSending has been called, posts the whole list through the metric API service under a
 * watchdog timeout. Cancelling the constructor's token, or calling StopCollectingMetrics, ends
 * ingestion and makes the loop close the open interval one last time before it exits.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace QualeZo.Metrics
{
    /// <summary>
    /// One entry in a posted request: a single logged count, stamped in Unix milliseconds, tagged
    /// with its workbook id and carrying the metadata given to Log.
    /// </summary>
    public sealed class MetricForRequest
    {
        public long timestamp { get; set; }
        public string workbookId { get; set; }
        public Dictionary<string, int> values { get; set; }
        public Dictionary<string, string> metadata { get; set; }
    }
    /// <summary>
    /// Body handed to the metric API service; GenerateMetricRequest fills version, sessionId and
    /// metrics.
    /// </summary>
    public sealed class MetricsRequest
    {
        public string token { get; set; }
        public string version { get; set; }
        public string sessionId { get; set; }
        public List<MetricForRequest> metrics { get; set; }
    }
    /// <summary>
    /// Hand-off between Log, which may run on any thread, and the main loop, which takes entries
    /// out one at a time.
    /// </summary>
    internal sealed class MetricBag : ConcurrentBag<(string workbookId,
                                                     DateTime timestamp,
                                                     MetricType metricType,
                                                     int count,
                                                     Dictionary<string, string> metadata)> { }
    /// <summary>
    /// Groups entries by workbook id; one instance holds one aggregation interval, and closed
    /// instances pile up in completedCounts until a post succeeds.
    /// </summary>
    internal sealed class MetricDict : Dictionary<string, List<(DateTime timestamp,
                                                                MetricType metricType,
                                                                int count,
                                                                Dictionary<string, string> metadata)>> { }
    public class MetricAggregator : IMetricAggregator
    {
        /// <summary>
        /// Bucket used when Log is given a null workbook id, so those entries still group under a
        /// key.
        /// </summary>
        private const string DEFAULT_WORKBOOK_ID = "Default-Workbook-Id";
        /// <summary>
        /// Period of the timer task in Start: 300,000 ms is five minutes.
        /// </summary>
        private const int AGGREGATION_INTERVAL_MS = 300_000;
        private const int SERVER_TIMEOUT_REGULAR_MS = 60_000;
        private const int SERVER_TIMEOUT_SHUTDOWN_MS = 5_000;
        /// <summary>
        /// Set by the timer task and cleared by the main loop only after it has closed the
        /// interval.
        /// </summary>
        private bool timeoutTriggered = false;
        private bool ingestionStopped = false;
        private bool sendingUnlocked = false;
        private readonly Guid sessionId = Guid.NewGuid();
        private readonly Services.Api.IMetricApiService metricApiService;
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne of the main loop; Log, the timer task, the
        /// cancellation callback and StopCollectingMetrics all set it to wake the loop.
        /// </summary>
        private readonly EventWaitHandle gotWorkEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Closed intervals not yet sent; it empties only after a successful post or on
        /// StopCollectingMetrics, so failed intervals ride along with the next attempt.
        /// </summary>
        private readonly List<MetricDict> completedCounts = new List<MetricDict>();
        private MetricBag countsToProcess = new MetricBag();
        private MetricDict countsInCurrentInterval = new MetricDict();
        /// <summary>
        /// Create an instance of the MetricAggregator
        /// </summary>
        /// <param name="metricApiService"></param>
        /// <param name="cancellationToken"></param>
        public MetricAggregator(Services.Api.IMetricApiService metricApiService, CancellationToken cancellationToken)
        {
            this.metricApiService = metricApiService;
            this.cancellationToken = cancellationToken;
            Start();
            // On cancellation, stop ingestion and wake the loop so it can close the open interval
            // and exit even while it is blocked on WaitOne.
            cancellationToken.Register(() =>
            {
                ingestionStopped = true;
                gotWorkEvent.Set();
            });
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
                // A null workbook id falls back to DEFAULT_WORKBOOK_ID instead of being rejected.
                if (workbookId == null)
                {
                    workbookId = DEFAULT_WORKBOOK_ID;
                }
                // Can we still log and add something to the queue
                if (!ingestionStopped &&
                    // Only if it is one or higher
                    count > 0)
                {
                    // DateTime.Now is local time; GenerateMetricRequest later converts it to Unix
                    // milliseconds through DateTimeOffset.
                    countsToProcess.Add((workbookId, DateTime.Now, metricType, count, metadata));
                    // Wakes the loop in case it is blocked on an empty bag.
                    gotWorkEvent.Set();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Stop collecting the metrics
        /// After calling this method we can't log any metrics anymore
        /// </summary>
        public void StopCollectingMetrics()
        {
            ingestionStopped = true;
            // The bag is swapped for a new instance rather than drained, so entries not yet taken
            // are dropped. The cleared interval then leaves the loop's final
            // ProcessCurrentInterval with no keys, so it posts nothing.
            countsToProcess = new MetricBag();
            completedCounts.Clear();
            countsInCurrentInterval.Clear();
            gotWorkEvent.Set();
        }
        private void ProcessCurrentInterval()
        {
            // An interval with no entries is not closed and no post is attempted, so any backlog
            // in completedCounts waits for the next interval that has entries.
            if (countsInCurrentInterval.Keys.Count > 0)
            {
                completedCounts.Add(countsInCurrentInterval);
                countsInCurrentInterval = new MetricDict();
                // While sending is locked, closed intervals keep accumulating in completedCounts
                // and all go out in the first post after UnlockSending.
                if (sendingUnlocked && completedCounts.Count > 0)
                {
                    PostCounts();
                }
            }
        }
        private void PostCounts()
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            try
            {
                // Watchdog: after 60,000 ms, or 5,000 ms once ingestion has stopped, it cancels
                // cts, which ends the Wait below. The finally block cancels cts early when the
                // send finishes first, which ends this delay.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        if (ingestionStopped)
                        {
                            await Task.Delay(SERVER_TIMEOUT_SHUTDOWN_MS, cts.Token);
                        }
                        else
                        {
                            await Task.Delay(SERVER_TIMEOUT_REGULAR_MS, cts.Token);
                        }
                        if (!cts.IsCancellationRequested)
                        {
                            cts.Cancel();
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
                // Sends every interval in completedCounts in one request; the same token goes to
                // the API call, so a watchdog timeout can cancel it.
                Task<bool> responseTask = SendMetricsJson(completedCounts, cts.Token);
                // This blocks the main loop until the send finishes or the watchdog fires; a
                // cancelled or failed wait is treated as a failed post and retried later.
                try
                {
                    responseTask.Wait(cts.Token);
                }
                catch (Exception)
                {
                }
                // A timed-out, faulted, cancelled or false result all count as failure and leave
                // completedCounts intact. Result is read only after the first three checks pass,
                // so it neither blocks nor throws here.
                if (!responseTask.IsCompleted || responseTask.IsFaulted || responseTask.IsCanceled || !responseTask.Result)
                {
                    CoreGlobals.Logger?.Error("Could not send metrics to the server, retrying later...");
                }
                else
                {
                    // Only a success clears the backlog. For example, if the posts at 5 and 10
                    // minutes fail and the one at 15 succeeds, that last request carries three
                    // dictionaries.
                    completedCounts.Clear();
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
        /// <summary>
        /// Flattens intervals into request entries, one per logged tuple in list order. Entries are
        /// not summed, so two Log calls with the same type and workbook produce two entries.
        /// </summary>
        private MetricsRequest GenerateMetricRequest(List<MetricDict> countsToSend)
        {
            var request = new MetricsRequest
            {
                version = "6.2.12",
                sessionId = sessionId.ToString(),
            };
            var requestMetrics = new List<MetricForRequest>();
            for (var j = 0; j < countsToSend.Count; j++)
            {
                foreach (var (key, value) in countsToSend[j])
                {
                    var workbookId = key;
                    foreach (var counts in value)
                    {
                        // values holds a single pair keyed by the enum member name, for example
                        // FINANCIAL_STATEMENT_SUITE_EXPORT mapped to the count.
                        var metric = new MetricForRequest
                        {
                            timestamp = new DateTimeOffset(counts.timestamp).ToUnixTimeMilliseconds(),
                            workbookId = workbookId,
                            values = new Dictionary<string, int>
                            {
                                { Enum.GetName(typeof(MetricType), counts.metricType), counts.count }
                            },
                            metadata = counts.metadata
                        };
                        requestMetrics.Add(metric);
                    }
                }
            }
            request.metrics = requestMetrics;
            return request;
        }
        private Task<bool> SendMetricsJson(List<MetricDict> metricList, CancellationToken token)
        {
            var data = GenerateMetricRequest(metricList);
            return metricApiService.SendMetricsJson(data, token);
        }
        private void AddMetric(string workbookId, DateTime timestamp, MetricType metricType, int count, Dictionary<string, string> metadata)
        {
            // Creates the workbook's list on its first entry in this interval.
            if (!countsInCurrentInterval.ContainsKey(workbookId))
            {
                countsInCurrentInterval[workbookId] = new List<(DateTime timestamp, MetricType metricType, int count, Dictionary<string, string> metadata)>();
            }
            countsInCurrentInterval[workbookId].Add((timestamp, metricType, count, metadata));
        }
        private void Start()
        {
            // Timer task: every AGGREGATION_INTERVAL_MS it raises timeoutTriggered and wakes the
            // loop; token cancellation ends it through an OperationCanceledException, which is
            // swallowed.
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        await Task.Delay(AGGREGATION_INTERVAL_MS, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                        timeoutTriggered = true;
                        gotWorkEvent.Set();
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    CoreGlobals.Logger?.Error(nameof(Start), ex);
                }
            }, cancellationToken);
            // main loop
            Task.Factory.StartNew(() =>
            {
                try
                {
                    while (true)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // Takes at most one entry per pass, so the stop and timeout checks below
                        // run between entries. When the bag is empty, the loop blocks until Log,
                        // the timer, the cancellation callback or StopCollectingMetrics sets the
                        // event.
                        if (!countsToProcess.IsEmpty)
                        {
                            if (countsToProcess.TryTake(out var counts))
                            {
                                AddMetric(counts.workbookId, counts.timestamp, counts.metricType, counts.count, counts.metadata);
                            }
                        }
                        else
                        {
                            gotWorkEvent.WaitOne();
                        }
                        // Stopping closes the open interval, which posts it with the short
                        // shutdown watchdog if it has entries and sending is unlocked, then ends
                        // the loop for good.
                        if (ingestionStopped)
                        {
                            ProcessCurrentInterval();
                            return;
                        }
                        // The flag is cleared only after the interval is closed and any post has
                        // returned, which can take up to the watchdog time.
                        if (timeoutTriggered)
                        {
                            ProcessCurrentInterval();
                            timeoutTriggered = false;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    CoreGlobals.Logger?.Error($"{nameof(Start)} StartNew", ex);
                }
            }, cancellationToken: cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        /// <summary>
        /// Sends nothing: it only logs a warning and returns a completed task, so batches leave
        /// only from the main loop.
        /// </summary>
        public Task FlushAsync()
        {
            CoreGlobals.Logger?.Warn($"{nameof(FlushAsync)}");
            return Task.CompletedTask;
        }
    }
}
