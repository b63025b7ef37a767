/*
 * Builds mathematical-accuracy review suggestions from the sums detected in each table of the
 * context graph. Within a table, sums are grouped by their total cell. When a total is claimed by
 * more than one sum, the sums in those groups whose orientation differs from the table's most
 * common orientation are dropped. Each remaining sum becomes one suggestion anchored at its total,
 * Declined when the sum is wrong and Accepted otherwise, with one Subtotal-tagged context item per
 * part. The count across all tables is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QualeZo;
using QualeZo.FinancialStatements;
using QualeZo.FinancialStatements.MathematicalAccuracy;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Services.Logging;

namespace ObreLix.Services.Suggestions
{
    public class MathematicalAccuracySuggestionProvider : ISuggestionProvider
    {
        private readonly ILogger logger;
        private readonly IDocument currentYearDocument;

        public MathematicalAccuracySuggestionProvider(IDocument _currentYearDocument, ILogger _logger)
        {
            logger = _logger;
            currentYearDocument = _currentYearDocument;
        }

        public IEnumerable<ReviewItemSuggestion> GenerateSuggestions(IContextGraph graph)
        {
            List<ReviewItemSuggestion> suggestions = new List<ReviewItemSuggestion>();
            foreach (var table in graph.SumsByTable.Values)
            {
                var sums = table.ToList();
                // The Count checks below treat each value as the list of sums sharing one total
                // cell, so grouping follows AmountCell equality.
                var sumsByTotal = new Dictionary<AmountCell, List<Sum>>();
                foreach (var sum in sums)
                {
                    sumsByTotal.UpsertElement(sum.Total, sum);
                }

                // Example: sums A and C have orientation P and sum B has Q; A and B both total
                // cell X, and C totals Y. X is claimed twice and P is the majority (2 of 3), so B
                // is removed while A and C stay.
                if (sumsByTotal.Any(kvp => kvp.Value.Count > 1))
                {
                    // The majority is taken over every sum in the table, not only the conflicting
                    // ones. On a tie, GroupBy keeps first-seen order and OrderByDescending is
                    // stable, so the tied orientation seen first wins.
                    var orientation = sums.GroupBy(sum => sum.Orientation).OrderByDescending(group => group.Count()).First().Key;
                    // The loop walks the dictionary rather than sums, so removing from sums inside
                    // it is allowed. If every sum sharing a total has a minority orientation, that
                    // total gets no suggestion.
                    foreach (var sum in sumsByTotal.Where(kvp => kvp.Value.Count > 1).SelectMany(kvp => kvp.Value))
                    {
                        if (sum.Orientation != orientation) sums.Remove(sum);
                    }
                }

                foreach (Sum sum in sums)
                {
                    ReviewItemSuggestion suggestion = CreateReviewItemSuggestionForSum(sum);
                    suggestions.Add(suggestion);
                }
            }
          
            logger.Log(new LogEntry(LoggingEventType.Information, $"Mathematical accuracy suggestions number: {suggestions.Count}"));
            return suggestions;
        }

        private ReviewItemSuggestion CreateReviewItemSuggestionForSum(Sum sum)
        {
            IEnumerable<ReviewContextItem> contextItems = sum.Parts.Select(part =>
            {
                ReviewSnip snip = (ReviewSnip)part.IndexedLocation.ConvertToSnip(typeof(ReviewSnip));
                snip.ReviewType = ReviewType.Subtotal;
                snip.Angle = part.IndexedLocation.Angle;
                return new ReviewContextItem(snip, part.Value, snip.FileName, currentYearDocument);
            });

            ReviewStatus status = sum.Wrong ? ReviewStatus.Declined : ReviewStatus.Accepted;
            ReviewItemSuggestion suggestion = CreateSuggestion(sum.Total.Value, sum.Total.IndexedLocation, status, sum.Orientation);

            // The Select above is lazy, so parts are converted to snips here, once, after the
            // anchor suggestion exists. A sum with no parts adds no context items.
            List<ReviewContextItem> reviewContextItems = contextItems.ToList();
            if (reviewContextItems.Any())
            {
                suggestion.AddContextItems(reviewContextItems);
            }

            suggestion.Comment = suggestion.GetDefaultComment();

            return suggestion;
        }

        private ReviewItemSuggestion CreateSuggestion(decimal amount, IxdeLia.Index.Processor.Models.IndexedLocation indexedLocation, ReviewStatus reviewStatus, ReviewOrientation orientation)
        {
            if (indexedLocation == null)
            {
                throw new NullReferenceException(nameof(indexedLocation));
            }

            if (reviewStatus != ReviewStatus.Accepted && reviewStatus != ReviewStatus.Declined)
            {
                throw new InvalidOperationException("reviewStatus must be Accepted or Declined");
            }

            ReviewSnip reviewSnip = IndexedLocationToReviewSnip(indexedLocation);
            return new ReviewItemSuggestion(ReviewType.MathematicalAccuracy, amount, reviewSnip, reviewStatus, null, document: currentYearDocument, orientation: orientation);
        }

        private ReviewSnip IndexedLocationToReviewSnip(IxdeLia.Index.Processor.Models.IndexedLocation indexedLocation)
        {
            if (indexedLocation == null)
            {
                throw new NullReferenceException(nameof(indexedLocation));
            }

            ReviewSnip snip = (ReviewSnip)indexedLocation.ConvertToSnip(typeof(ReviewSnip));
            snip.ReviewType = ReviewType.Subtotal;
            snip.Angle = indexedLocation.Angle;
            return snip;
        }
    }
}
