/*
 * Provides the shared steps for building a set of statement pages keyed by 1-based page number and
 * filling them from a document and its review data. Subclasses create the page dictionary, then
 * feed it amount index values, suggestions, review items and comments through the generic Add
 * methods. Every review item, comment and index value is looked up by its own page number, so each
 * must have a matching key in the dictionary. It also turns suggestions into one scrollbar
 * highlight each through the drawable-items factory.
 */
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using QualeZo.Utils;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Models.DataStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObreLix.Models.Drawing.Pages.Base
{
    public abstract class BaseStatementPageFactory
    {
        protected readonly IDrawableItemsFactory DrawableItemsFactory;
        protected BaseStatementPageFactory(IDrawableItemsFactory drawableItemsFactory)
        {
            DrawableItemsFactory = drawableItemsFactory;
        }

        protected virtual Dictionary<int, IReferencePage> CreateReferencePages(int numPages)
        {
            var pages = new Dictionary<int, IReferencePage>();
            // Keys run from 1 to numPages inclusive; zero or a negative count yields an empty
            // dictionary.
            for (var i = 1; i <= numPages; i++) pages[i] = new ReferencePage(DrawableItemsFactory, i);

            return pages;
        }

        /// <summary>
        /// A null sequence is a no-op; suggestions whose page number exceeds the page count are
        /// skipped silently.
        /// </summary>
        protected void AddSuggestions<T>(IEnumerable<ReviewItemSuggestion> suggestions,
            Dictionary<int, T> statementPages) where T : IStatementPage
        {
            if (suggestions == null)
                return;

            foreach (var suggestion in suggestions)
            {
                // This should never happen, it's just a safeguard
                if (suggestion.PageNumber <= statementPages.Count)
                {
                    // The guard only bounds the number from above and assumes keys run 1..Count,
                    // so a page number of zero or below still reaches the indexer and throws
                    // KeyNotFoundException.
                    var pageNumber = suggestion.PageNumber;
                    statementPages[pageNumber].AddSuggestion(suggestion);
                }
            }
        }

        /// <summary>
        /// Optional hooks run immediately before and after each review item is placed on its page;
        /// null hooks are skipped.
        /// </summary>
        protected Action<ReviewItem> BeforeReviewItemAddedAction { get; set; }
        protected Action<ReviewItem> AfterReviewItemAddedAction { get; set; }

        /// <summary>
        /// Unlike AddSuggestions there is no page check, so a review item with a page number
        /// missing from the dictionary throws KeyNotFoundException partway through the loop.
        /// </summary>
        protected void AddReviewItems<T>(IEnumerable<ReviewItem> reviewItems,
            Dictionary<int, T> statementPages) where T : IStatementPage
        {
            if (reviewItems == null)
                return;

            foreach (var reviewItem in reviewItems)
            {
                var pageNumber = reviewItem.PageNumber;
                BeforeReviewItemAddedAction?.Invoke(reviewItem);
                statementPages[pageNumber].AddReviewItem(reviewItem);
                AfterReviewItemAddedAction?.Invoke(reviewItem);
            }
        }

        /// <summary>
        /// Comments are placed with the same AddReviewItem call as review items but without the
        /// before and after hooks.
        /// </summary>
        protected void AddComments<T>(IEnumerable<ReviewItem> comments,
            Dictionary<int, T> statementPages) where T : IStatementPage
        {
            if (comments == null)
                return;

            foreach (var comment in comments)
            {
                var pageNumber = comment.PageNumber;
                statementPages[pageNumber].AddReviewItem(comment);
            }
        }


        /// <summary>
        /// Returns quietly when the document has no non-partial amount index, which also keeps
        /// GetAmountIndexesValues from throwing.
        /// </summary>
        protected void AddIndexedValuesFromDocument<T>(IPribevioDocument pribevioDocument, Dictionary<int, T> statementPages)
            where T : IIndexValueContainer
        {
            if (!AmountNonPartialIndexExists(pribevioDocument)) return;

            foreach (var value in GetAmountIndexesValues(pribevioDocument))
            {
                var pageNumber = value.IndexedLocation.PageNumber;
                statementPages[pageNumber].AddIndexedLocations(value);
            }    
        }

        /// <summary>
        /// Yields one value per location of each amount, e.g. an amount of 100.00 found at three
        /// locations yields three entries. Being an iterator, the null check and its exception run
        /// on the first MoveNext, not at the call.
        /// </summary>
        protected static IEnumerable<IndexValue<decimal>> GetAmountIndexesValues(IPribevioDocument pribevioDocument)
        {
            var amountIndex = pribevioDocument?.Indexes?.AmountIndex;

            if (amountIndex?.NoPartialsIndex == null)
                throw new NullReferenceException(nameof(amountIndex));

            foreach (var kvp in amountIndex.NoPartialsIndex)
            {
                foreach (var indexLocation in kvp.Value)
                {
                    var indexValue = new IndexValue<decimal>
                    {
                        IndexedLocation = indexLocation,
                        Value = kvp.Key
                    };
                    yield return indexValue;
                }
            }
        }

        protected static bool AmountNonPartialIndexExists(IPribevioDocument pribevioDocument)
        {
            return pribevioDocument?.Indexes?.AmountIndex?.NoPartialsIndex != null;
        }

        /// <summary>
        /// Generate scrollbar highlights for each page which contains a suggestion
        /// </summary>
        protected List<ScrollbarHighlight> CreateScrollbarHighlights(IEnumerable<ReviewItemSuggestion> suggestions, int totalPages)
        {
            var highlights = new List<ScrollbarHighlight>();
            if (suggestions == null)
            {
                return highlights;
            }
            if (totalPages == 0)
            {
                return highlights;
            }
            foreach (var suggestion in suggestions)
            {
                // One highlight per suggestion; several suggestions on the same page produce
                // separate highlights.
                ScrollbarHighlight highlight = DrawableItemsFactory.CreateScrollbarHighlight(suggestion.PageNumber, suggestion.Status, totalPages);
                highlights.Add(highlight);
            }

            return highlights;
        }
    }
}
