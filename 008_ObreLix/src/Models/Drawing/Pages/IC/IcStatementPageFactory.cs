/*
 * Builds IC statement pages and reference pages for a document version, one page per document
 * page, numbered from 1. It fills them with indexed values, suggestions, review items, reference
 * tickmarks and comments. The constructor gives the base factory two callbacks for adding review
 * items: the first assigns or tracks each item's number, and the second collects the item's
 * context items. Statement pages get their reference tickmarks from those collected items only
 * after every review item has been added. Reference pages instead gather context items straight
 * from the review items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;

namespace ObreLix.Models.Drawing.Pages.IC
{
    public class IcStatementPageFactory : BaseStatementPageFactory, IIcStatementPageFactory
    {
        /// <summary>
        /// Set only while CreateIcStatementPages runs; AfterReviewItemAdded appends to it.
        /// </summary>
        private List<ReviewContextItem> contextItemsToAdd;

        /// <summary>
        /// The highest review item number seen or assigned so far. It is never reset, so numbering
        /// continues across calls on the same factory.
        /// </summary>
        public int ItemIndex { get; private set; }

        public IcStatementPageFactory(IDrawableItemsFactory drawableItemsFactory) : base(drawableItemsFactory)
        {
            this.BeforeReviewItemAddedAction = this.BeforeReviewItemAdded;
            this.AfterReviewItemAddedAction = this.AfterReviewItemAdded;
        }

        public Dictionary<int, IIcStatementPage> CreateIcStatementPages(PRIBEVIOVersion pribevioVersion)
        {
            IPribevioDocument currentYearDocument = pribevioVersion.CurrentYearDocument;

            if (currentYearDocument == null)
            {
                return new Dictionary<int, IIcStatementPage>();
            }

            int numPages = currentYearDocument.GetNumPages();
            Dictionary<int, IIcStatementPage> statementPages = CreateStatementPages(numPages);

            AddIndexedValuesFromDocument(currentYearDocument, statementPages);
            AddSuggestions(pribevioVersion.InternalConsistencyReviewItemSuggestions, statementPages);

            // The list has to exist before AddReviewItems, because the after-add callback appends
            // to it. Tickmarks are added only after every item is in.
            this.contextItemsToAdd = new List<ReviewContextItem>();
            AddReviewItems(pribevioVersion.InternalConsistencyReviewItems, statementPages);
            this.AddReferenceTickmarks(this.contextItemsToAdd, statementPages);
            this.contextItemsToAdd = null;

            AddComments(pribevioVersion.CommentsReviewItems, statementPages);

            return statementPages;
        }

        /// <summary>
        /// Returns an empty list for a null version, missing suggestions or zero pages; otherwise
        /// the highlights come from the suggestions only.
        /// </summary>
        public List<ScrollbarHighlight> CreateScrollbarHighlights(PRIBEVIOVersion pribevioVersion, int totalPages)
        {
            List<ScrollbarHighlight> scrollbarHighlights = new List<ScrollbarHighlight>();

            if (pribevioVersion == null)
            {
                return scrollbarHighlights;
            }

            if (pribevioVersion.InternalConsistencyReviewItemSuggestions == null)
            {
                return scrollbarHighlights;
            }

            if (totalPages == 0)
            {
                return scrollbarHighlights;
            }

            return base.CreateScrollbarHighlights(pribevioVersion.InternalConsistencyReviewItemSuggestions, totalPages);
        }

        protected override Dictionary<int, IReferencePage> CreateReferencePages(int numPages)
        {
            Dictionary<int, IReferencePage> referencePages = new Dictionary<int, IReferencePage>();

            // Pages are keyed from 1 to numPages, which matches the page numbers used by context
            // items and index entries.
            for (int i = 1; i <= numPages; i++)
            {
                referencePages[i] = new IcReferencePage(DrawableItemsFactory, i);
            }

            return referencePages;
        }

        public Dictionary<int, IReferencePage> CreateReferencePages(PRIBEVIOVersion pribevioVersion)
        {
            IPribevioDocument pribevioDocument = pribevioVersion.CurrentYearDocument;

            if (pribevioDocument == null)
            {
                return new Dictionary<int, IReferencePage>();
            }

            int numPages = pribevioDocument.GetNumPages();
            var result = CreateReferencePages(numPages);

            // This view holds the same page objects, so filling icPages also fills result; the
            // cast requires every page to be an IIcReferencePage.
            var icPages = result.ToDictionary(kvp => kvp.Key, kvp => (IIcReferencePage)kvp.Value);
            AddIndexedValuesFromDocument(pribevioDocument, icPages);
            AddIndexedLocationsFromDocument(pribevioDocument, icPages);

            List<ReviewContextItem> reviewItems = GetReviewContextItems(pribevioVersion.InternalConsistencyReviewItems);
            AddReferenceTickmarks(reviewItems, icPages);

            return result;
        }

        private Dictionary<int, IIcStatementPage> CreateStatementPages(int numPages)
        {
            Dictionary<int, IIcStatementPage> statementPages = new Dictionary<int, IIcStatementPage>();

            for (int i = 1; i <= numPages; i++)
            {
                statementPages[i] = new IcStatementPage(DrawableItemsFactory, i);
            }

            return statementPages;
        }

        /// <summary>
        /// An item with Index 0 gets the next number, and an item with a higher number raises the
        /// counter so later new items follow it. For example, with ItemIndex 3, items indexed 0, 7
        /// and 0 end up as 4, 7 and 8.
        /// </summary>
        private void BeforeReviewItemAdded(ReviewItem reviewItem)
        {
            if (reviewItem.Index == 0)
            {
                reviewItem.Index = ++this.ItemIndex;
            }
            else if (reviewItem.Index > this.ItemIndex)
            {
                this.ItemIndex = reviewItem.Index;
            }
        }

        private void AfterReviewItemAdded(ReviewItem reviewItem)
        {
            foreach (ReviewContextItem contextItem in reviewItem.ContextItems)
            {
                this.contextItemsToAdd.Add(contextItem);
            }
        }

        private List<ReviewContextItem> GetReviewContextItems(IEnumerable<ReviewItem> reviewItems)
        {
            if (reviewItems == null)
            {
                return new List<ReviewContextItem>();
            }

            List<ReviewContextItem> contextItems = new List<ReviewContextItem>();

            foreach (var reviewItem in reviewItems)
            {
                contextItems.AddRange(reviewItem.ContextItems);
            }

            return contextItems;
        }

        private void AddReferenceTickmarks<T>(
            List<ReviewContextItem> contextItems,
            Dictionary<int, T> statementPages)
            where T : IReviewContextItemsContainer
        {
            // Context items whose page number has no matching page are skipped silently.
            if (contextItems == null || statementPages == null)
                return;

            if (!contextItems.Any() || !statementPages.Any())
                return;

            foreach (var contextItem in contextItems)
            {
                if (statementPages.TryGetValue(contextItem.PageNumber, out T statementPage))
                {
                    statementPage.AddReferenceTickmark(contextItem);
                }
            }
        }

        /// <summary>
        /// Lazily flattens the string index, yielding every location from each entry's collection.
        /// </summary>
        private IEnumerable<IndexedLocation> GetStringIndexesValues(IPribevioDocument pribevioDocument)
        {
            foreach (var kvp in pribevioDocument.Indexes.StringIndex.Index)
            {
                foreach (var indexedValue in kvp.Value)
                {
                    yield return indexedValue;
                }
            }
        }

        private void AddIndexedLocationsFromDocument(IPribevioDocument pribevioDocument, Dictionary<int, IIcReferencePage> statementPages)
        {
            if (pribevioDocument?.Indexes?.StringIndex?.Index == null)
            {
                return;
            }

            var indexValues = GetStringIndexesValues(pribevioDocument);

            foreach (var item in indexValues)
            {
                int pageOfIndex = item.PageNumber;
                // Each location's page number must be a key in the dictionary, or the indexer
                // throws KeyNotFoundException.
                statementPages[pageOfIndex].AddStringIndexedLocation(item);
            }
        }
    }
}
