using System.Collections.Generic;
using System.Drawing;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Views.Controls;

namespace ObreLix.Models.Drawing.Pages.Base
{
    /// <summary>
    /// Contract of <see cref="StatementPageService{T}"/>.
    /// </summary>
    public interface IStatementPageService
    {
        void Initialize(PRIBEVIOVersion pribevioVersion);

        IEnumerable<ScrollbarHighlight> GetScrollbarHighlights();

        PRIBEVIOVersion PRIBEVIOVersion { get; }

        /// <summary>
        /// Pages are keyed by an int, the same kind of value the page-number parameters below take.
        /// </summary>
        Dictionary<int, IDrawablePage> DrawablePages { get; }

        ReviewItem GetReviewItem(StatementPoint statementPoint);

        ReviewItem GetReviewItemFromTarget(StatementPoint statementPoint);

        ReviewItemSuggestion GetSuggestion(StatementPoint statementPoint);

        ReviewItemSuggestion GetAppliedSuggestion(ReviewItem reviewItem);

        ReviewItem ApplySuggestion(ReviewItemSuggestion suggestion);

        /// <summary>
        /// The three overloads differ only in whether a review status and a comment are given.
        /// </summary>
        ReviewItem ApplySuggestion(ReviewItemSuggestion suggestion, ReviewStatus reviewStatus);

        ReviewItem ApplySuggestion(ReviewItemSuggestion suggestion, ReviewStatus reviewStatus, string comment);

        /// <summary>
        /// Returns a list of review items for the whole batch.
        /// </summary>
        List<ReviewItem> ApplySuggestions(IEnumerable<ReviewItemSuggestion> suggestionsToApply);

        List<ReviewItem> GetReviewItemsByStatus(ReviewStatus status);

        void RemoveReviewItem(ReviewItem reviewItem);

        void RemoveReviewItems(List<ReviewItem> reviewItems);

        void RemoveSuggestion(ReviewItemSuggestion reviewItemSuggestion);

        /// <summary>
        /// As out parameters, reviewItems is assigned on both the true and the false path.
        /// </summary>
        bool TryGetSelectedReviewItems(int pageNumber, out IEnumerable<ReviewItem> reviewItems);

        bool TrySetSelectedReviewItems(int pageNumber, ReviewItem item, out IEnumerable<ReviewItem> reviewItems);

        IndexValue<decimal> GetIndexedValue(StatementPoint statementPoint);

        ReviewItemSuggestion CreateReviewItemSuggestionFromIndex(IndexValue<decimal> indexValue, ReviewType reviewType);

        void AddReviewItem(ReviewItem newReviewItem);

        void UpdateReviewItem(ReviewItem reviewItem);

        void UpdateReviewItems(List<ReviewItem> updatedReviewItems);

        /// <summary>
        /// Both out lists are assigned on every return, whether the result is true or false.
        /// </summary>
        bool TryApplySuggestionsToPage(int pageNumber, out List<ReviewItemSuggestion> appliedSuggestions, out List<ReviewItem> appliedTickmarks);

        bool TryApplySuggestion(StatementPoint statementPoint, out ReviewItemSuggestion appliedSuggestion, out ReviewItem reviewItem);

        ReviewItemSuggestion GetFirstSuggestionAfterPage(int pageNumber);

        /// <summary>
        /// Returns the review item it creates.
        /// </summary>
        ReviewItem AddComment(string comment, int pageNumber, PointF position, ReviewType type);

        void AddCommentTickmark(ReviewItem comment);

        List<ReviewItemSuggestion> GetSuggestionsByStatus(ReviewStatus status);

        void ClearCtrlSelectedItem(int pageNumber);

        bool TrySetHoverState(StatementPoint statementPoint);
    }
}
