using QualeZo.Metrics;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObreLix.Metrics
{
    /// <summary>
    /// Provides a clearner, more-concise set of methods for reporting metrics about ReviewItems/ReviewSuggestions.
    /// </summary>
    public class PRIBEVIOMetricLogger : IFSSMetricLogger
    {
        /// <summary>
        /// Maps a suggestion's review type and tick/cross status to its created metric; pairs not
        /// listed, such as comments or None, are never counted.
        /// </summary>
        private readonly Dictionary<(ReviewType type, ReviewStatus status), MetricType> createdMetrics = new Dictionary<(ReviewType type, ReviewStatus status), MetricType>
        {
            { (ReviewType.BalanceSheet, ReviewStatus.Accepted), MetricType.CreatedSuggestionBS },
            { (ReviewType.BalanceSheet, ReviewStatus.Declined), MetricType.CreatedSuggestionBSC },
            { (ReviewType.IncomeStatement, ReviewStatus.Accepted), MetricType.CreatedSuggestionIS },
            { (ReviewType.IncomeStatement, ReviewStatus.Declined), MetricType.CreatedSuggestionISC },
            { (ReviewType.CashFlowStatement, ReviewStatus.Accepted), MetricType.CreatedSuggestionCF },
            { (ReviewType.CashFlowStatement, ReviewStatus.Declined),  MetricType.CreatedSuggestionCFC }
        };

        /// <summary>
        /// Manual marks are counted by review type only, so a manual tick and a manual cross of the
        /// same type land on the same metric.
        /// </summary>
        private readonly Dictionary<ReviewType, MetricType> manualCreatedMetrics = new Dictionary<ReviewType, MetricType>
        {
            { ReviewType.BalanceSheet, MetricType.CreatedManualBS },
            { ReviewType.IncomeStatement, MetricType.CreatedManualIS },
            { ReviewType.CashFlowStatement,  MetricType.CreatedManualCF }
        };

        private readonly Dictionary<(ReviewType type, ReviewStatus status), MetricType> deletedMetrics = new Dictionary<(ReviewType type, ReviewStatus status), MetricType>
        {
            { (ReviewType.BalanceSheet, ReviewStatus.Accepted), MetricType.DeletedSuggestionBS },
            { (ReviewType.BalanceSheet, ReviewStatus.Declined), MetricType.DeletedSuggestionBSC },
            { (ReviewType.IncomeStatement, ReviewStatus.Accepted), MetricType.DeletedSuggestionIS },
            { (ReviewType.IncomeStatement, ReviewStatus.Declined), MetricType.DeletedSuggestionISC },
            { (ReviewType.CashFlowStatement, ReviewStatus.Accepted), MetricType.DeletedSuggestionCF },
            { (ReviewType.CashFlowStatement, ReviewStatus.Declined),  MetricType.DeletedSuggestionCFC }
        };

        /// <summary>
        /// Key order is (type, current status, original status); a suggestion first made as a Cross
        /// and now a Tick reports the "C" variant, e.g. ChangedSuggestionBSC.
        /// </summary>
        private readonly Dictionary<(ReviewType type, ReviewStatus status, ReviewStatus originalStatus), MetricType> changedMetrics = new Dictionary<(ReviewType type, ReviewStatus status, ReviewStatus originalStatus), MetricType>
        {
            { (ReviewType.BalanceSheet, ReviewStatus.Accepted, ReviewStatus.Declined), MetricType.ChangedSuggestionBSC },
            { (ReviewType.BalanceSheet, ReviewStatus.Declined, ReviewStatus.Accepted), MetricType.ChangedSuggestionBS },
            { (ReviewType.IncomeStatement, ReviewStatus.Accepted, ReviewStatus.Declined), MetricType.ChangedSuggestionISC },
            { (ReviewType.IncomeStatement, ReviewStatus.Declined, ReviewStatus.Accepted), MetricType.ChangedSuggestionIS },
            { (ReviewType.CashFlowStatement, ReviewStatus.Accepted, ReviewStatus.Declined), MetricType.ChangedSuggestionCFC },
            { (ReviewType.CashFlowStatement, ReviewStatus.Declined, ReviewStatus.Accepted), MetricType.ChangedSuggestionCF }
        };
        private readonly IMetricAggregator metricAggregator;
        private bool disabled;
        /// <summary>
        /// Turning this off stops the aggregator collecting and turning it on unlocks sending; Log
        /// itself does not check this flag.
        /// </summary>
        public bool Disabled
        {
            get => disabled;
            set
            {
                disabled = value;
                if (disabled)
                {
                    metricAggregator?.StopCollectingMetrics();
                }
                else
                {
                    metricAggregator?.UnlockSending();
                }            
            }
        }

        public PRIBEVIOMetricLogger(IMetricAggregator _metricAggregator)
        {
            this.metricAggregator = _metricAggregator;
        }

        public void LogNewSuggestionsMetric(IEnumerable<ReviewItemSuggestion> suggestions)
        {
            // A null batch is ignored so callers can pass a missing suggestion list without a
            // check.
            if (suggestions == null) return;

            // Group by type/status
            foreach (var group in suggestions.GroupBy(s => (s.Type, s.Status)))
            {
                // Groups whose type and status have no created metric are dropped rather than
                // logged under a fallback.
                if (createdMetrics.TryGetValue(group.Key, out var metric))
                {
                    // One Log call per group: three balance-sheet ticks give a single
                    // CreatedSuggestionBS entry with count 3.
                    Log(metric, group.Count());
                }
            }
        }

        public void LogNewTickmarkMetric(ReviewItem item)
        {
            // ReviewItemIsValid dereferences item, so a null item throws here.
            if (!ReviewItemIsValid(item)) return;
            if (item.OriginalSuggestion)
            {
                // if item is a suggestion which was not deleted but retyped
                if(createdMetrics.TryGetValue((item.Type, item.Status), out var metric))
                {
                    Log(metric, 1);
                }
            }
            else
            {
                // if user created a new manual suggestion
                if (manualCreatedMetrics.TryGetValue(item.Type, out var metric))
                {
                   Log(metric, 1);
                }
            }
        }

        public void LogAutoTickmarkDeletedMetric(ReviewItem item)
        {
            // Only items that came from a suggestion count as deleted suggestions; manual marks
            // are skipped.
            if (!ReviewItemIsValid(item) || !item.OriginalSuggestion) return;

            if (deletedMetrics.TryGetValue((item.Type, item.Status), out var metric))
            {
                Log(metric, 1);
            }
        }

        public void LogAutoTickmarkChangedMetric(ReviewItem item)
        {
            if (!ReviewItemIsValid(item) || !item.OriginalSuggestion) return;

            // If status equals OriginalStatus there is no entry, so an unchanged item logs
            // nothing.
            if (changedMetrics.TryGetValue((item.Type, item.Status, item.OriginalStatus), out var metric))
            {
                Log(metric, 1);
            }
        }

        public void LogExport()
        {
            Log(MetricType.FINANCIAL_STATEMENT_SUITE_EXPORT, 1);
        }

        public void LogPRIBEVIOOpened()
        {
            Log(MetricType.FINANCIAL_STATEMENT_SUITE, 1);
        }

        public void LogNewProject()
        {
            Log(MetricType.FINANCIAL_STATEMENT_SUITE_NEW_PROJECT, 1);
        }

        public void LogNewVersion()
        {
            Log(MetricType.FINANCIAL_STATEMENT_SUITE_NEW_VERSION, 1);
        }

        /// <summary>
        /// This method is used strictly for BI reporting, so we are able to sum
        /// the total number of review items created, and match it with the
        /// number of exports.
        /// </summary>
        /// <param name="reviewItem"></param>
        public void LogCommentPlaced(ReviewItem reviewItem)
        {
            // Only comments with visible text count, so an empty or whitespace comment does not
            // raise the created total.
            if (reviewItem == null || reviewItem.Status != ReviewStatus.Comment || string.IsNullOrWhiteSpace(reviewItem.Comment)) return;
            LogReviewItemCreated(1);
        }

        /// <summary>
        /// This method is used strictly for BI reporting, so we are able to sum
        /// the total number of review items created, and match it with the
        /// number of exports.
        /// </summary>
        /// <param name="count"></param>
        public void LogReviewItemCreated(int count)
        {
            Log(MetricType.FINANCIAL_STATEMENT_SUITE_REVIEW_ITEM_CREATED, count);
        }

        /// <summary>
        /// Every metric goes through here; with no aggregator the call does nothing.
        /// </summary>
        internal void Log(MetricType metric, int count)
        {
            metricAggregator?.Log(metric, count, null);
        }

        private bool ReviewItemIsValid(ReviewItem item)
        {
            // A None or Comment status and a None or Suggestion type have no metric entries, so these
            // items are rejected before any lookup.
            if (item.Status == ReviewStatus.None || item.Status == ReviewStatus.Comment || item.Type == ReviewType.None || item.Type == ReviewType.Suggestion) return false;
            return true;
        }
    }
}
