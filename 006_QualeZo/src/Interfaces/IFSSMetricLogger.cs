/*
 * Declares metric logging calls for new suggestions, tickmarks created, deleted or changed, placed
 * comments, review item counts, exports, new versions and LogPRIBEVIOOpened. Members carry an
 * explicit public modifier, which changes nothing in an interface.
 */
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using System.Collections.Generic;

namespace QualeZo.Interfaces
{
    public interface IFSSMetricLogger
    {
        public void LogNewSuggestionsMetric(IEnumerable<ReviewItemSuggestion> suggestions);

        public void LogNewTickmarkMetric(ReviewItem item);

        public void LogAutoTickmarkDeletedMetric(ReviewItem item);

        public void LogAutoTickmarkChangedMetric(ReviewItem item);

        public void LogExport();

        public void LogPRIBEVIOOpened();

        public void LogNewVersion();

        public void LogCommentPlaced(ReviewItem reviewItem);

        public void LogReviewItemCreated(int count);
    }
}
