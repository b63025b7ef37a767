/*
 * Produces prior-year-consistency suggestions by matching amounts in the current-year graph
 * against the prior-year graph supplied at construction. PreviousYearContextAnalyzer finds the
 * matches, which are split by their Correct flag. Each correct match becomes an Accepted
 * suggestion on its current-year location, with the prior-year amount and location attached as a
 * context item from the prior-year document. Each incorrect match becomes a Declined suggestion
 * anchored on its current-year location. The combined count is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QualeZo.FinancialStatements;
using QualeZo.FinancialStatements.Context.Analyzers;
using QualeZo.FinancialStatements.PreviousYear;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using QualeZo.Models.Settings;
using ObreLix.Models.DataStorage;
using ObreLix.Services.Logging;

namespace ObreLix.Services.Suggestions
{
    public class PriorYearConsistencySuggestionProvider : ISuggestionProvider
    {
        private readonly ILogger logger;
        private readonly IPribevioDocument currentYearDocument;
        private readonly IPribevioDocument priorYearDocument;
        private readonly IContextGraph pyGraph;
        private readonly YearDetectionSettings yearDetectionSettings;

        public PriorYearConsistencySuggestionProvider(IPribevioDocument currentYearDocument, IPribevioDocument priorYearDocument, IContextGraph pyGraph, 
                                                      YearDetectionSettings yearDetectionSettings, ILogger logger)
        {
            this.currentYearDocument = currentYearDocument;
            this.priorYearDocument = priorYearDocument;
            this.pyGraph = pyGraph;
            this.yearDetectionSettings = yearDetectionSettings;
            this.logger = logger;
        }

        public IEnumerable<ReviewItemSuggestion> GenerateSuggestions(IContextGraph cyGraph)
        {
            var suggester = new PreviousYearContextAnalyzer(cyGraph, pyGraph, yearDetectionSettings);
            // A new analyzer is built on each call from both graphs and the year settings, so no
            // match state carries over between calls.
            var yearMatches = suggester.FindAllMatches(false, 3);
            // Both filters run over the same match results, and all suggestions for correct
            // matches are added to the list before any for incorrect matches.
            var corrects = yearMatches.Where(match => match.Correct);
            var incorrects = yearMatches.Where(match => !match.Correct);

            var suggestions = new List<ReviewItemSuggestion>();
            foreach (var correct in corrects)
            {
                //snip for the prior-year amount/number
                ReviewSnip curSnip = (ReviewSnip)correct.PreviousYearLocation.ConvertToSnip(typeof(ReviewSnip));
                curSnip.ReviewType = ReviewType.PreviousYearConsistency;
                curSnip.Angle = correct.PreviousYearLocation.Angle;

                //suggestion for the current-year amount/number
                var suggestion = CreateSuggestion(currentYearDocument, correct.Amount, correct.CurrentYearLocation, ReviewStatus.Accepted, ReviewOrientation.None);

                //add context snip/location for the prior-year amount/number
                suggestion.AddContextItem(new ReviewContextItem(curSnip, correct.PyAmount, curSnip.FileName, priorYearDocument), true);
                suggestions.Add(suggestion);
            }

            foreach (var incorrect in incorrects)
            {
                ReviewStatus status = incorrect.Correct ? ReviewStatus.Accepted : ReviewStatus.Declined;
                var suggestion = CreateSuggestion(currentYearDocument, incorrect.Amount, incorrect.CurrentYearLocation, status, ReviewOrientation.None);
                if (incorrect.Correct && incorrect.PreviousYearLocation != null)
                {
                    ReviewSnip curSnip = (ReviewSnip)incorrect.PreviousYearLocation.ConvertToSnip(typeof(ReviewSnip));
                    curSnip.ReviewType = ReviewType.PreviousYearConsistency;
                    curSnip.Angle = incorrect.PreviousYearLocation.Angle;

                    suggestion.AddContextItem(new ReviewContextItem(curSnip, incorrect.PyAmount, curSnip.FileName, priorYearDocument), true);
                }
                suggestion.Comment = suggestion.GetDefaultComment();
                suggestions.Add(suggestion);
            }
            // The logged count covers suggestions from both loops.
            logger.Log(new LogEntry(LoggingEventType.Information, $"Prior Year Consistency suggestions number: {suggestions.Count}"));
            return suggestions;
        }

        /// <summary>
        /// The anchor belongs to the document passed in, which both callers set to the current-year
        /// document; prior-year data appears only as context items.
        /// </summary>
        private ReviewItemSuggestion CreateSuggestion(IPribevioDocument document, decimal amount, IxdeLia.Index.Processor.Models.IndexedLocation indexedLocation, ReviewStatus reviewStatus, ReviewOrientation orientation)
        {
            if (indexedLocation == null)
            {
                // A match without a current-year location throws here, which ends
                // GenerateSuggestions before anything is logged or returned.
                throw new NullReferenceException(nameof(indexedLocation));
            }

            // Both callers pass only Accepted or Declined, and any other ReviewStatus is rejected.
            if (reviewStatus != ReviewStatus.Accepted && reviewStatus != ReviewStatus.Declined)
            {
                throw new InvalidOperationException("reviewStatus must be Accepted or Declined");
            }

            ReviewSnip reviewSnip = IndexedLocationToReviewSnip(indexedLocation);
            // All suggestions built here share the PreviousYearConsistency type, and both callers
            // pass ReviewOrientation.None.
            return new ReviewItemSuggestion(ReviewType.PreviousYearConsistency, amount, reviewSnip, reviewStatus, null, document: document, orientation: orientation);
        }

        private ReviewSnip IndexedLocationToReviewSnip(IxdeLia.Index.Processor.Models.IndexedLocation indexedLocation)
        {
            if (indexedLocation == null)
            {
                throw new NullReferenceException(nameof(indexedLocation));
            }

            ReviewSnip snip = (ReviewSnip)indexedLocation.ConvertToSnip(typeof(ReviewSnip));
            // Snips built here are tagged PreviousYearConsistency, like the context snips above.
            snip.ReviewType = ReviewType.PreviousYearConsistency;
            snip.Angle = indexedLocation.Angle;
            return snip;
        }
    }
}
