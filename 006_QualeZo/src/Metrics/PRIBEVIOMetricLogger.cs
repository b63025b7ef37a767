/*
 * Turns review-item events into metric counts and forwards them to an IMetricAggregator tagged
 * with the current workbook id. Lookup tables map a review type and status, or a type alone for
 * manual tickmarks, to a MetricType, and a combination missing from a table is silently not
 * logged. Tickmark items are first screened by ReviewItemIsValid, which rejects None and All types
 * and None and Comment statuses. Every public method ends in the internal Log, which reads the
 * workbook id at call time and does nothing when no aggregator was supplied.
 */
using System.Collections.Generic;
using System.Linq;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;

namespace QualeZo.Metrics 
{
    public class PRIBEVIOMetricLogger : Interfaces.IFSSMetricLogger
    {
        private readonly Interfaces.IHaveWorkbookInfo workbookInfo;
        private readonly IMetricAggregator metricAggregator;

        /// <summary>
        /// Counters for suggestions and auto tickmarks when created; only the Accepted and Declined
        /// statuses of the three check types have entries.
        /// </summary>
        private readonly Dictionary<(ReviewType type, ReviewStatus status), MetricType> createdMetrics = new Dictionary<(ReviewType, ReviewStatus), MetricType>
        {
            { (ReviewType.MathematicalAccuracy, ReviewStatus.Accepted), MetricType.PRIBEVIO_AUTO_TICKMARK_CORRECT_CREATED_MA },
            { (ReviewType.MathematicalAccuracy, ReviewStatus.Declined), MetricType.PRIBEVIO_AUTO_TICKMARK_FINDING_CREATED_MA },
            { (ReviewType.InternalConsistency, ReviewStatus.Accepted), MetricType.PRIBEVIO_AUTO_TICKMARK_CORRECT_CREATED_IC },
            { (ReviewType.InternalConsistency, ReviewStatus.Declined), MetricType.PRIBEVIO_AUTO_TICKMARK_FINDING_CREATED_IC },
            { (ReviewType.PreviousYearConsistency, ReviewStatus.Accepted), MetricType.PRIBEVIO_AUTO_TICKMARK_CORRECT_CREATED_PY },
            { (ReviewType.PreviousYearConsistency, ReviewStatus.Declined), MetricType.PRIBEVIO_AUTO_TICKMARK_FINDING_CREATED_PY },
        };

        /// <summary>
        /// Manual tickmarks are counted by type alone, whatever their status.
        /// </summary>
        private readonly Dictionary<ReviewType, MetricType> manualCreatedMetrics = new Dictionary<ReviewType, MetricType>
        {
            { ReviewType.MathematicalAccuracy, MetricType.PRIBEVIO_MANUAL_TICKMARK_PLACED_MA },
            { ReviewType.InternalConsistency, MetricType.PRIBEVIO_MANUAL_TICKMARK_PLACED_IC },
            { ReviewType.PreviousYearConsistency, MetricType.PRIBEVIO_MANUAL_TICKMARK_PLACED_PY },
        };

        /// <summary>
        /// Same keys as createdMetrics, used when an auto tickmark is deleted and counted by its
        /// status at deletion time.
        /// </summary>
        private readonly Dictionary<(ReviewType type, ReviewStatus status), MetricType> deletedMetrics = new Dictionary<(ReviewType, ReviewStatus), MetricType>
        {
            { (ReviewType.MathematicalAccuracy, ReviewStatus.Accepted), MetricType.PRIBEVIO_AUTO_TICKMARK_CORRECT_DELETED_MA },
            { (ReviewType.MathematicalAccuracy, ReviewStatus.Declined), MetricType.PRIBEVIO_AUTO_TICKMARK_FINDING_DELETED_MA },
            { (ReviewType.InternalConsistency, ReviewStatus.Accepted), MetricType.PRIBEVIO_AUTO_TICKMARK_CORRECT_DELETED_IC },
            { (ReviewType.InternalConsistency, ReviewStatus.Declined), MetricType.PRIBEVIO_AUTO_TICKMARK_FINDING_DELETED_IC },
            { (ReviewType.PreviousYearConsistency, ReviewStatus.Accepted), MetricType.PRIBEVIO_AUTO_TICKMARK_CORRECT_DELETED_PY },
            { (ReviewType.PreviousYearConsistency, ReviewStatus.Declined), MetricType.PRIBEVIO_AUTO_TICKMARK_FINDING_DELETED_PY },
        };

        /// <summary>
        /// The key is (type, current status, original status), and the counter is named after the
        /// original status. For example, a MathematicalAccuracy tickmark now Accepted but
        /// originally Declined counts as PRIBEVIO_AUTO_TICKMARK_FINDING_CHANGED_MA. Pairs where the
        /// current status equals the original have no entry, so they log nothing.
        /// </summary>
        private readonly Dictionary<(ReviewType type, ReviewStatus status, ReviewStatus originalStatus), MetricType> changedMetrics = new Dictionary<(ReviewType, ReviewStatus, ReviewStatus), MetricType>
        {
            { (ReviewType.MathematicalAccuracy, ReviewStatus.Accepted, ReviewStatus.Declined), MetricType.PRIBEVIO_AUTO_TICKMARK_FINDING_CHANGED_MA },
            { (ReviewType.MathematicalAccuracy, ReviewStatus.Declined, ReviewStatus.Accepted), MetricType.PRIBEVIO_AUTO_TICKMARK_CORRECT_CHANGED_MA },
            { (ReviewType.InternalConsistency, ReviewStatus.Accepted, ReviewStatus.Declined), MetricType.PRIBEVIO_AUTO_TICKMARK_FINDING_CHANGED_IC },
            { (ReviewType.InternalConsistency, ReviewStatus.Declined, ReviewStatus.Accepted), MetricType.PRIBEVIO_AUTO_TICKMARK_CORRECT_CHANGED_IC },
            { (ReviewType.PreviousYearConsistency, ReviewStatus.Accepted, ReviewStatus.Declined), MetricType.PRIBEVIO_AUTO_TICKMARK_FINDING_CHANGED_PY },
            { (ReviewType.PreviousYearConsistency, ReviewStatus.Declined, ReviewStatus.Accepted), MetricType.PRIBEVIO_AUTO_TICKMARK_CORRECT_CHANGED_PY },
        };

        public PRIBEVIOMetricLogger(Interfaces.IHaveWorkbookInfo _workbookInfo, IMetricAggregator _metricAggregator)
        {
            workbookInfo = _workbookInfo;
            metricAggregator = _metricAggregator;
        }

        public void LogNewSuggestionsMetric(IEnumerable<ReviewItemSuggestion> suggestions)
        {
            // A null sequence logs nothing, and an empty one logs nothing too because no groups
            // form.
            if (suggestions == null)
            {
                return;
            }

            // Makes one Log call per (type, status) group, with the group size as the count. Three
            // MathematicalAccuracy Accepted suggestions and one InternalConsistency Declined give
            // CORRECT_CREATED_MA with 3 and FINDING_CREATED_IC with 1. Suggestions skip
            // ReviewItemIsValid, and groups missing from createdMetrics are dropped.
            foreach (var groupedSuggestions in suggestions.GroupBy(s => (s.Type, s.Status)))
            {
                if (createdMetrics.TryGetValue(groupedSuggestions.Key, out var metricType))
                {
                    Log(metricType, groupedSuggestions.Count());
                }
            }
        }

        public void LogNewTickmarkMetric(ReviewItem item)
        {
            if (!ReviewItemIsValid(item))
            {
                return;
            }

            // Tickmarks that came from a suggestion reuse the created counters; others count as
            // manual placements.
            if (item.OriginalSuggestion)
            {
                if (createdMetrics.TryGetValue((item.Type, item.Status), out var metricType))
                {
                    Log(metricType, 1);
                    return;
                }
            }
            else
            {
                if (manualCreatedMetrics.TryGetValue(item.Type, out var metricType))
                {
                    Log(metricType, 1);
                    return;
                }
            }
        }

        public void LogAutoTickmarkDeletedMetric(ReviewItem item)
        {
            // Only tickmarks that came from a suggestion are tracked for deletion; manual ones
            // return here.
            if (!ReviewItemIsValid(item) || !item.OriginalSuggestion)
            {
                return;
            }

            if (deletedMetrics.TryGetValue((item.Type, item.Status), out var metricType))
            {
                Log(metricType, 1);
            }
        }
        public void LogAutoTickmarkChangedMetric(ReviewItem item)
        {
            // As with deletion, changes are counted only for tickmarks that came from a
            // suggestion.
            if (!ReviewItemIsValid(item) || !item.OriginalSuggestion)
            {
                return;
            }

            if (changedMetrics.TryGetValue((item.Type, item.Status, item.OriginalStatus), out var metricType))
            {
                Log(metricType, 1);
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

        public void LogNewVersion()
        {
            Log(MetricType.FINANCIAL_STATEMENT_SUITE_NEW_VERSION, 1);
        }
        
        public void LogCommentPlaced(ReviewItem reviewItem)
        {
            // A comment counts only when the item has Comment status and non-blank text, and it is
            // logged as one created review item, not as a tickmark.
            if (reviewItem == null || reviewItem.Status != ReviewStatus.Comment || string.IsNullOrWhiteSpace(reviewItem.Comment))
            {
                return;
            }
            
            LogReviewItemCreated(1);
        }
        
        public void LogReviewItemCreated(int count)
        {
            Log(MetricType.FINANCIAL_STATEMENT_SUITE_REVIEW_ITEM_CREATED, count);
        }

        internal void Log(MetricType metric, int count)
        {
            // The workbook id is read on each call, so a later change in workbookInfo is picked
            // up. Both aggregators here group a null id under their default key.
            metricAggregator?.Log(metric, count, workbookInfo.WorkbookId);
        }

        /// <summary>
        /// Check if the following values are valid:
        /// - Status
        /// - Type
        /// - Is it a comment ReviewItem
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool ReviewItemIsValid(ReviewItem item)
        {
            // Also rejects a null item as the caller's guard, since it throws on null; None and
            // All types and None or Comment statuses never map to a tickmark counter.
            if (item.Status == ReviewStatus.None || item.Status == ReviewStatus.Comment || item.Type == ReviewType.None || item.Type == ReviewType.All)
            {
                // Statuses and types rejected here have no tickmark counter, so callers return
                // before any table lookup.
                return false;
            }
            return true;
        }
    }
}
