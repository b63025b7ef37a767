/*
 * Stores review items and the suggestions they come from. A suggestion is applied to a document,
 * singly or in bulk for a review type, and becomes a review item. Suggestions can be filtered by a
 * decimal threshold, queried by page, type or status, and removed. The store also updates or
 * removes tickmarks and keeps non-transferable review items in their own set.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Models.Documents;
using System;
using System.Collections.Generic;

namespace QualeZo.Models.FinancialStatements.ReviewItems
{
    public interface IReviewItemStorage
    {
        /// <summary>
        /// The updator maps each tickmark to a string array, and the recalculation flag and
        /// optional document go with it to the implementer.
        /// </summary>
        void UpdateTickmarks(List<ITickmark> tickmarksToUpdate, Func<ITickmark, string[]> updator, bool recalculatePageRequired, IDocument document = null);
        void RemoveTickmarks(List<ITickmark> tickmarksToRemove);
        IEnumerable<ReviewItemSuggestion> GetSuggestionsWithoutTickmarks();
        ReviewItem RemoveNonTransferableReviewItem(ReviewItem reviewItem);
        IEnumerable<ReviewItem> ReviewItems { get; }

        ReviewItem ApplySuggestion(ReviewItemSuggestion suggestion, IDocument document, bool shouldRefresh = true);
        void ApplySuggestions(IEnumerable<ReviewItemSuggestion> suggestions, IDocument document, ReviewType reviewType);
        void FilterMathematicalAccuracySuggestions(decimal filter);
        IEnumerable<ReviewItemSuggestion> GetSuggestions(int page, ReviewType type);
        IEnumerable<ReviewItemSuggestion> GetSuggestions(ReviewType type, ReviewStatus status);
        IEnumerable<ReviewItem> NonTransferableReviewItems { get; }
        void RemoveSuggestion(ReviewItemSuggestion suggestion);
    }
}
