using System.Collections.Generic;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Views.Controls;

namespace ObreLix.Models.Drawing.Pages.Base
{
    /// <summary>
    /// Statement page holding suggestions, review items and indexed values, with hit testing.
    /// </summary>
    public interface IStatementPage : IDrawablePage, IIndexValueContainer
    {
        #region Statement

        /// <summary>
        /// Adds a suggestion to the page so it is drawn and can be hit tested.
        /// </summary>
        void AddSuggestion(ReviewItemSuggestion reviewItemSuggestion);

        /// <summary>
        /// Adds a list of suggestions in one call.
        /// </summary>
        void AddSuggestions(List<ReviewItemSuggestion> reviewItemSuggestions);

        void AddReviewItem(ReviewItem reviewItem);

        /// <summary>
        /// Removes the review item from the page.
        /// </summary>
        void RemoveReviewItem(ReviewItem reviewItem);
        
        /// <summary>
        /// Removes the suggestion from the page.
        /// </summary>
        void RemoveReviewItemSuggestion(ReviewItemSuggestion suggestion);

        void AddReviewItems(List<ReviewItem> reviewItems);

        /// <summary>
        /// Finds the applied suggestion that matches the review item.
        /// </summary>
        ReviewItemSuggestion GetAppliedSuggestion(ReviewItem reviewItem);

        /// <summary>
        /// Returns suggestions that have not been applied.
        /// </summary>
        List<ReviewItemSuggestion> GetActiveSuggestions();

        List<ReviewItem> GetReviewItems();

        /// <summary>
        /// Call after a review item changes so the page draws it again.
        /// </summary>
        void UpdateReviewItem(ReviewItem reviewItem);

        #endregion Statement

        #region Tickmarks

        /// <summary>
        /// Checks whether any tickmarks have been selected for the current page.
        /// </summary>
        /// <returns>True, if any tickmarks have been selected.</returns>
        bool HasSelectedItems();

        /// <summary>
        /// Gets all selected locations with a TickmarkStamp on the current page.
        /// </summary>
        /// <returns>An empty list, if no stamped locations have been selected. Otherwise the list of all selected locations.</returns>
        List<ReviewItem> GetSelectedTickmarksToReviewItem();

        /// <summary>
        /// Selects the indexed location that has been clicked on, or deselects it, if it was already selected.
        /// </summary>
        /// <param name="item">The review item of the selected indexed value</param>
        /// <returns>True, if the click action resulted in the underline being selected.</returns>
        bool SelectItemByCtrl(ReviewItem item);
        #endregion Tickmarks

        #region HitTesting
        /// <summary>
        /// Queries the reviewItemSuggestion container for the reviewItemSuggestion at the given statementPoint.
        /// </summary>
        /// <param name="statementPoint">The point on the page for which to query the reviewItemSuggestion container</param>
        /// <returns>A single reviewItemSuggestion for the statementPoint, if there is a review item suggestion at the point</returns>
        ReviewItemSuggestion GetSuggestion(StatementPoint statementPoint);

        /// <summary>
        /// Queries the reviewItems container for the reviewItem at the given statementPoint.
        /// </summary>
        /// <param name="statementPoint">The point on the page for which to query the reviewItem container</param>
        /// <returns>A single review item for the statementPoint, if there is a review item at the point</returns>
        ReviewItem GetReviewItem(StatementPoint statementPoint);

        /// <summary>
        /// Queries the reviewItems container for the reviewItem at the given statementPoint.
        /// This function is also looking for the reviewItem's target, which is the contextItem on the review page.
        /// </summary>
        /// <param name="statementPoint">The point on the page for which to query the reviewItem container</param>
        /// <returns>A single review item for the statementPoint, if there is a review item at the point</returns>
        ReviewItem GetReviewItemByTarget(StatementPoint statementPoint);

        /// <summary>
        /// Queries the IndexContainer for indexedValue for the given statementPoint.
        /// </summary>
        /// <param name="statementPoint">The point on the page for which to query the IndexContainer</param>
        /// <returns>A single indexedValue for the statementPoint, if there is one indexedValue at the point</returns>
        IndexValue<decimal> GetIndexedValue(StatementPoint statementPoint);
        #endregion HitTesting

        /// <summary>
        /// Clears tickmarks that have been selected even if new tickmarks are being selected.
        /// </summary>
        void ClearSelectedTickmarks();
    }
}
