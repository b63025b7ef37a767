/*
 * Turns internal-consistency findings into review suggestions for the current-year document.
 * GenerateSuggestions asks the injected provider for an analyzer chosen by the graph's note
 * detector, then runs that analyzer over the same graph. Each usable finding becomes one
 * suggestion, Accepted when the finding is correct and Declined otherwise. The suggestion is
 * anchored at the finding's amount location and carries its notes, a default comment and one
 * context item per non-null index location. The number of suggestions built is logged before the
 * list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QualeZo.FinancialStatements;
using QualeZo.FinancialStatements.Context;
using QualeZo.FinancialStatements.Context.Analyzers.InternalConsistency;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Services.Logging;

namespace ObreLix.Services.Suggestions
{
    public class InternalConsistencySuggestionsProvider : ISuggestionProvider
    {
        private readonly ILogger logger;
        private readonly IDocument currentYearDocument;
        private readonly IInternalConsistencyContextAnalyzerProvider contextAnalyzerProvider;

        public InternalConsistencySuggestionsProvider(IDocument _currentYearDocument, IInternalConsistencyContextAnalyzerProvider _contextAnalyzerProvider, ILogger _logger)
        {
            currentYearDocument = _currentYearDocument;                                        
            contextAnalyzerProvider = _contextAnalyzerProvider;
            logger = _logger;
        }

        public IEnumerable<ReviewItemSuggestion> GenerateSuggestions(IContextGraph graph)
        {
            var suggestions = contextAnalyzerProvider.GetAnalyzer(graph.NoteDetector).FindSuggestions(graph);
            var createdSuggestions = new List<ReviewItemSuggestion>();
            suggestions.ForEach(suggestion =>
            {
                // A finding with an empty index list, or one holding only nulls, produces no
                // suggestion, so every suggestion built here has at least one context item.
                if (suggestion.Indexes.Any(s => s != null))
                {
                    var createdSuggestion = CreateReviewItemSuggestion(suggestion.Context, suggestion.Indexes, suggestion.Correct ? ReviewStatus.Accepted : ReviewStatus.Declined);
                    createdSuggestions.Add(createdSuggestion);
                }
            });
            logger.Log(new LogEntry(LoggingEventType.Information, $"Internal consistency suggestions number: {createdSuggestions.Count}"));
            return createdSuggestions;
        }


        private ReviewContextItem AmountContextToReviewContextItem(IxdeLia.Index.Processor.Models.IndexedLocation iv, IDocument document, ReviewStatus status)
        {
            var snip = (ReviewSnip)iv.ConvertToSnip(typeof(ReviewSnip));
            snip.ReviewType = ReviewType.InternalConsistency;
            snip.Angle = iv.Angle;

            // Context items for Declined findings are marked navigation-only; those for Accepted
            // findings are not.
            return new ReviewContextItem( snip, iv.Text, snip.FileName, document) { IsNavigationOnly = status == ReviewStatus.Declined};
        }

        private ReviewItemSuggestion CreateReviewItemSuggestion(AmountContext context, List<IxdeLia.Index.Processor.Models.IndexedLocation> suggestions, ReviewStatus status)
        {
            ReviewItemSuggestion reviewItemSuggestion = CreateSuggestion(context.Amount, context.Location, status);
            reviewItemSuggestion.Notes = context.Notes;
            // Notes are copied before the default comment is generated and before any context item
            // is added.
            reviewItemSuggestion.Comment = reviewItemSuggestion.GetDefaultComment();
            foreach (IxdeLia.Index.Processor.Models.IndexedLocation location in suggestions)
            {
                if (location != null)
                {
                    reviewItemSuggestion.AddContextItem(AmountContextToReviewContextItem(location, currentYearDocument, status), true);
                }
            }

            return reviewItemSuggestion;
        }

        private ReviewItemSuggestion CreateSuggestion(decimal amount, IxdeLia.Index.Processor.Models.IndexedLocation indexedLocation, ReviewStatus reviewStatus)
        {
            // A finding without an amount location throws here; the exception escapes the ForEach,
            // so GenerateSuggestions returns nothing and logs no count.
            if (indexedLocation == null)
            {
                throw new NullReferenceException(nameof(indexedLocation));
            }

            // GenerateSuggestions only passes Accepted or Declined, and any other ReviewStatus is
            // rejected.
            if (reviewStatus != ReviewStatus.Accepted && reviewStatus != ReviewStatus.Declined)
            {
                throw new InvalidOperationException("reviewStatus must be Accepted or Declined");
            }

            ReviewSnip reviewSnip = IndexedLocationToReviewSnip(indexedLocation);
            // The anchor is tied to the current-year document with ReviewOrientation.None, unlike
            // mathematical-accuracy suggestions, which carry their sum's orientation.
            return new ReviewItemSuggestion(ReviewType.InternalConsistency, amount, reviewSnip, reviewStatus, null, document: currentYearDocument, orientation: ReviewOrientation.None);
        }

        /// <summary>
        /// Tags the anchor snip InternalConsistency, the same tag given to the context snips built
        /// for each location.
        /// </summary>
        private ReviewSnip IndexedLocationToReviewSnip(IxdeLia.Index.Processor.Models.IndexedLocation indexedLocation)
        {
            if (indexedLocation == null)
            {
                throw new NullReferenceException(nameof(indexedLocation));
            }

            ReviewSnip snip = (ReviewSnip)indexedLocation.ConvertToSnip(typeof(ReviewSnip));
            snip.ReviewType = ReviewType.InternalConsistency;
            snip.Angle = indexedLocation.Angle;
            return snip;
        }
    }
}
