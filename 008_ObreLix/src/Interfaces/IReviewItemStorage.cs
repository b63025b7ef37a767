using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using System.Collections.Generic;

namespace ObreLix.Interfaces
{
    /// <summary>
    /// Holds suggestions and findings for one review type, with the applied items per document.
    /// </summary>
    public interface IReviewItemStorage
    {
        /// <summary>
        /// Each storage serves a single review type.
        /// </summary>
        ReviewType ReviewType { get; }

        IEnumerable<ReviewItemSuggestion> AllSuggestions { get; }

        IEnumerable<ReviewItem> AllFindings { get; }

        /// <summary>
        /// Returns suggestions that match the filter value.
        /// </summary>
        IEnumerable<ReviewItemSuggestion> FilterSuggestions(long filterValue);

        /// <summary>
        /// By default removed suggestions are counted among the incorrect ones.
        /// </summary>
        IEnumerable<ReviewItem> GetIncorrectSuggestions(bool includeRemovedSuggestions = true);

        IEnumerable<ReviewItem> GetIncorrectFindings();

        int GetFindingsCount();

        /// <summary>
        /// Generates and adds a new suggestion based on the provided information.
        /// </summary>
        /// <param name="document">The document that the suggestion pertains to.</param>
        /// <param name="indexedLocation">The location that the suggestion has been mapped to.</param>
        /// <param name="amount">The amount value of an indexed value this suggestion targets.</param>
        /// <param name="status">The type of a suggestion.</param>
        /// <param name="orientation">The orientation of a suggestion.</param>
        /// <param name="contextItems">The context items of the original review item that the suggestion is based off.</param>
        /// <returns>The generated and added suggestion.</returns>
        ReviewItemSuggestion AddSuggestion(IDocument document, IndexedLocation indexedLocation, decimal amount, ReviewStatus status, ReviewOrientation orientation = default, IEnumerable<ReviewContextItem> contextItems = null);

        /// <summary>
        /// Dictionary of documentId and List of <see cref="ReviewItem"/>
        /// </summary>
        Dictionary<int, List<ReviewItem>> AppliedTickmarks { get; }

        /// <summary>
        /// Dictionary of documentId and List of suggestions that have been applied already.
        /// </summary>
        Dictionary<int, List<ReviewItemSuggestion>> AppliedSuggestions { get; }

        /// <summary>
        /// Dictionary of documentId and List of <see cref="ReviewItemSuggestion"/>
        /// </summary>
        Dictionary<int, List<ReviewItemSuggestion>> Suggestions { get; }

        /// <summary>
        /// Removes the suggestion from the stored suggestions.
        /// </summary>
        void RemoveSuggestion(ReviewItemSuggestion suggestion);

        /// <summary>
        /// Looks up by location, amount and item type, so two values with the same amount at
        /// different locations stay apart.
        /// </summary>
        ReviewItem GetReviewItemOrSuggestion(IndexedLocation indexedLocation, decimal amount, ReviewItemType itemType);

        /// <summary>
        /// Turns a suggestion into a finding for the given document.
        /// </summary>
        void AddFinding(ReviewItemSuggestion suggestion, IDocument document);

        void AddFindings(IEnumerable<ReviewItemSuggestion> suggestions, IDocument document);

        IEnumerable<ReviewItemSuggestion> GetSuggestionsInPage(int pageNumber);

        /// <summary>
        /// Gets suggestions that have the desired status.
        /// </summary>
        /// <param name="status">Status of suggestions to get.</param>
        /// <returns>A list of suggestions.</returns>
        IEnumerable<ReviewItemSuggestion> GetSuggestionsByStatus(ReviewStatus status);

        /// <summary>
        /// Lets the view mark pages holding suggestions without loading the whole list.
        /// </summary>
        bool PageHasSuggestion(int pageNumber);

        /// <summary>
        /// Removes an applied tickmark from AppliedTickmarks.
        /// </summary>
        void RemoveAppliedTickmark(ReviewItem reviewItem);

        /// <summary>
        /// Applies a new status to a suggestion. If flag "createReviewItem" is set
        /// to true, a review item will be created instead of just an applied suggestion.
        /// </summary>
        /// <param name="suggestion">Suggestion to be applied.</param>
        /// <param name="status">Status to apply.</param>
        /// <param name="document">Document associated.</param>
        /// <param name="createReviewItem">Flag to create a review item</param>
        /// <returns>Return instance of a review item</returns>
        ReviewItem ApplySuggestion(ReviewItemSuggestion suggestion, ReviewStatus status, IDocument document, bool createReviewItem = true);

        /// <summary>
        /// Restores the state of a suggestion based on the information in the provided ReviewItem.
        /// This method searches through the current suggestions to find a match based on document ID, page number,
        /// indexed location, and amount. If a match is found, the suggestion's state is updated to reflect it's original state.
        /// If no match is found, a new suggestion is created with the original state information.
        /// </summary>
        /// <param name="reviewItem">The review item containing the original state information</param>
        /// <returns>Returns the restored ReviewItemSuggestion</returns>
        ReviewItemSuggestion RestoreSuggestion(ReviewItem reviewItem);
    }
}
