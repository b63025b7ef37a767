using System.Collections.Generic;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;

namespace ObreLix.Interfaces
{
    /// <summary>
    /// Records usage metrics for tickmarks, suggestions, versions, export and projects.
    /// </summary>
    public interface IFSSMetricLogger
    {
        /// <summary>
        /// While Disabled is true, the logging calls are meant to record nothing.
        /// </summary>
        bool Disabled { get; set; }

        /// <summary>
        /// Log new (manually applied) auto-suggestion.
        /// </summary>
        /// <param name="suggestions"></param>
        void LogNewSuggestionsMetric(IEnumerable<ReviewItemSuggestion> suggestions);

        /// <summary>
        /// Log new manually created tickmark.
        /// </summary>
        /// <param name="item"></param>
        void LogNewTickmarkMetric(ReviewItem item);

        /// <summary>
        /// Log deletion of an auto tickmark.
        /// </summary>
        /// <param name="item"></param>
        void LogAutoTickmarkDeletedMetric(ReviewItem item);

        /// <summary>
        /// Log change of an auto tickmark.
        /// </summary>
        /// <param name="item"></param>
        void LogAutoTickmarkChangedMetric(ReviewItem item);
        
        /// <summary>
        /// Log exporting.
        /// </summary>
        void LogExport();

        /// <summary>
        /// Open PRIBEVIO with a project.
        /// </summary>
        void LogPRIBEVIOOpened();

        /// <summary>
        /// Add new version.
        /// </summary>
        void LogNewVersion();

        /// <summary>
        /// Log a comment that was placed.
        /// </summary>
        /// <param name="reviewItem"></param>
        void LogCommentPlaced(ReviewItem reviewItem);
        
        /// <summary>
        /// Log creation of review items.
        /// </summary>
        void LogReviewItemCreated(int count);

        /// <summary>
        /// Log new project creation
        /// </summary>
        void LogNewProject();
    }
}
