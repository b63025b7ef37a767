/*
 * Keeps a dictionary of statement pages keyed by page number and sends each lookup, selection,
 * add, update and removal of review items and suggestions to the page whose number the point, item
 * or suggestion carries. Changes are also written to the PRIBEVIOVersion that derived classes set,
 * and several methods then raise the OnReviewItem callbacks. Suggestions become review items
 * through one path: a ReviewItem is built from the suggestion against the current-year document
 * and passed to the protected AddReviewItem, which stores it, stamps its text and adds it to the
 * page. Initialize must have set the pages and the version before use, because most members read
 * StatementPages and PribevioVersion without a null check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Models.DataStorage;
using ObreLix.Views.Controls;

namespace ObreLix.Models.Drawing.Pages.Base
{
    /// <summary>
    /// Base for services that hold one statement page per page number and keep each page's review
    /// items in step with the stored items of the current PRIBEVIOVersion. Derived classes supply the
    /// pages and fill them in Initialize.
    /// </summary>
    public abstract class StatementPageService<T> : IStatementPageService, IReviewItemChangeSubscriber where T : IStatementPage
    {
        /// <summary>
        /// Set by derived classes. It is read by every method that stores, updates or removes
        /// items, and its CurrentYearDocument is passed as both document arguments whenever an item
        /// is built from a suggestion.
        /// </summary>
        protected PRIBEVIOVersion PribevioVersion;
        /// <summary>
        /// Supplies the stamp whose Text becomes the Text of every item that passes through the
        /// protected AddReviewItem.
        /// </summary>
        private readonly ITickmarkStampService tickmarkStampService;

        public StatementPageService(ITickmarkStampService _tickmarkStampService)
        {
            this.tickmarkStampService = _tickmarkStampService;
        }

        /// <summary>
        /// Maps page number to page. A point, item or suggestion whose page number has no entry
        /// usually yields null, false or no action. ApplySuggestions and the public AddReviewItem
        /// use the indexer instead, so they throw KeyNotFoundException.
        /// </summary>
        protected abstract Dictionary<int, T> StatementPages { get; }

        public abstract void Initialize(PRIBEVIOVersion pribevioVersion);

        public abstract IEnumerable<ScrollbarHighlight> GetScrollbarHighlights();

        /// <summary>
        /// These callbacks are invoked with ?., so an unset one is skipped. Not every add path
        /// raises OnReviewItemAdded: the one-argument ApplySuggestion and AddCommentTickmark raise
        /// nothing.
        /// </summary>
        public Action<ReviewItem> OnReviewItemRemoved { get; set; }

        public Action<ReviewItem> OnReviewItemAdded { get; set; }

        public Action<ReviewItem> OnReviewItemUpdated { get; set; }

        public Action<ReviewItem> OnReviewItemSuggestionManuallyApplied { get; set; }

        public PRIBEVIOVersion PRIBEVIOVersion => this.PribevioVersion;

        /// <summary>
        /// Builds a new dictionary on each get, so adding to or removing from the result leaves
        /// StatementPages unchanged. With no pages it returns an empty dictionary, not null.
        /// </summary>
        public virtual Dictionary<int, IDrawablePage> DrawablePages
        {
            get
            {
                var result = new Dictionary<int, IDrawablePage>();
                if (StatementPages == null)
                {
                    return result;
                }

                result = StatementPages.ToDictionary(kv => kv.Key, kv => (IDrawablePage)kv.Value);

                return result;
            }
        }

        /// <summary>
        /// Picks the page by statementPoint.Page and lets that page resolve the point. Returns null
        /// when no page has that number.
        /// </summary>
        public virtual ReviewItem GetReviewItem(StatementPoint statementPoint)
        {
            if (StatementPages.TryGetValue(statementPoint.Page, out var page))
            {
                return page.GetReviewItem(statementPoint);
            }

            return null;
        }

        /// <summary>
        /// Uses the same page routing as GetReviewItem but asks the page's GetReviewItemByTarget.
        /// </summary>
        public virtual ReviewItem GetReviewItemFromTarget(StatementPoint statementPoint)
        {
            if (StatementPages.TryGetValue(statementPoint.Page, out var page))
            {
                return page.GetReviewItemByTarget(statementPoint);
            }

            return null;
        }

        public ReviewItemSuggestion GetSuggestion(StatementPoint statementPoint)
        {
            if (StatementPages.TryGetValue(statementPoint.Page, out var page))
            {
                return page.GetSuggestion(statementPoint);
            }

            return null;
        }

        /// <summary>
        /// Looks up the page by the item's PageNumber rather than by a point.
        /// </summary>
        public ReviewItemSuggestion GetAppliedSuggestion(ReviewItem reviewItem)
        {
            if (StatementPages.TryGetValue(reviewItem.PageNumber, out var page))
            {
                return page.GetAppliedSuggestion(reviewItem);
            }

            return null;
        }

        /// <summary>
        /// Copies the suggestion's status, custom text and text into the new item and stores it
        /// through AddReviewItem, which then replaces Text with the stamp text. No callback is
        /// raised, and null is returned when the suggestion's page is unknown.
        /// </summary>
        public ReviewItem ApplySuggestion(ReviewItemSuggestion suggestion)
        {
            if (StatementPages.TryGetValue(suggestion.PageNumber, out var page))
            {
                var newItem = new ReviewItem(suggestion, PribevioVersion.CurrentYearDocument, PribevioVersion.CurrentYearDocument, null)
                {
                    Status = suggestion.Status,
                    CustomText = suggestion.CustomText,
                    Text = suggestion.Text
                };
                AddReviewItem(newItem, page);
                return newItem;
            }

            return null;
        }

        /// <summary>
        /// Unlike the one-argument overload, the caller picks the status and Text starts as
        /// CustomText before AddReviewItem overwrites it. OnReviewItemAdded and then
        /// OnReviewItemSuggestionManuallyApplied are both raised.
        /// </summary>
        public virtual ReviewItem ApplySuggestion(ReviewItemSuggestion suggestion, ReviewStatus reviewStatus)
        {
            if (StatementPages.TryGetValue(suggestion.PageNumber, out var page))
            {
                var newItem = new ReviewItem(suggestion, PribevioVersion.CurrentYearDocument, PribevioVersion.CurrentYearDocument, null)
                {
                    Status = reviewStatus,
                    CustomText = suggestion.CustomText,
                    Text = suggestion.CustomText
                };
                AddReviewItem(newItem, page);

                OnReviewItemAdded?.Invoke(newItem);
                OnReviewItemSuggestionManuallyApplied?.Invoke(newItem);

                return newItem;
            }

            return null;
        }

        /// <summary>
        /// A Comment status needs a non-blank comment: a null, empty or whitespace comment returns
        /// null and adds nothing, while a real one is written onto the suggestion itself before
        /// delegating. With any other status the comment argument is ignored.
        /// </summary>
        public ReviewItem ApplySuggestion(ReviewItemSuggestion suggestion, ReviewStatus reviewStatus, string comment)
        {
            if (reviewStatus == ReviewStatus.Comment && string.IsNullOrWhiteSpace(comment))
            {
                return null;
            }
            else if (reviewStatus == ReviewStatus.Comment && !string.IsNullOrWhiteSpace(comment))
            {
                suggestion.Comment = comment;
            }

            return ApplySuggestion(suggestion, reviewStatus);
        }

        /// <summary>
        /// Each suggestion becomes an item carrying its default comment and is added and announced
        /// one at a time. If a suggestion's page number has no page, the indexer throws
        /// KeyNotFoundException, and the items added before it stay added.
        /// </summary>
        public List<ReviewItem> ApplySuggestions(IEnumerable<ReviewItemSuggestion> suggestionsToApply)
        {
            var newItems = new List<ReviewItem>();
            foreach (var suggestion in suggestionsToApply)
            {
                var newItem = new ReviewItem(suggestion, PribevioVersion.CurrentYearDocument, PribevioVersion.CurrentYearDocument, null)
                {
                    Comment = suggestion.GetDefaultComment()
                };
                var page = (IStatementPage)StatementPages[newItem.PageNumber];
                AddReviewItem(newItem, page);
                newItems.Add(newItem);

                OnReviewItemAdded?.Invoke(newItem);
            }

            return newItems;
        }

        /// <summary>
        /// Collects matching items from every page in dictionary order. Returns an empty list when
        /// no item has the status.
        /// </summary>
        public List<ReviewItem> GetReviewItemsByStatus(ReviewStatus status)
        {
            var items = new List<ReviewItem>();
            foreach (var page in StatementPages.Values)
            {
                items.AddRange(page.GetReviewItems().Where(ri => ri.Status == status));
            }

            return items;
        }

        /// <summary>
        /// Removes a reviewItem from its page.
        /// </summary>
        public virtual void RemoveReviewItem(ReviewItem reviewItem)
        {
            if (StatementPages == null || StatementPages.Any() == false)
            {
                return;
            }

            // An item is removed from the version and announced only when its page exists.
            // Otherwise the call does nothing.
            if (StatementPages.TryGetValue(reviewItem.PageNumber, out var page))
            {
                page.RemoveReviewItem(reviewItem);
                PribevioVersion.RemoveReviewItem(reviewItem);
                OnReviewItemRemoved?.Invoke(reviewItem);
            }
        }

        /// <summary>
        /// Removes the reviewItems from all pages.
        /// </summary>
        public void RemoveReviewItems(List<ReviewItem> reviewItems)
        {
            if (reviewItems == null)
            {
                throw new System.NullReferenceException("reviewItems");
            }

            // A null list throws before any removal. Each item goes through RemoveReviewItem, and
            // the next line removes it from the version even when its page number has no page.
            foreach (var item in reviewItems)
            {
                RemoveReviewItem(item);
                PribevioVersion.RemoveReviewItem(item);
            }
        }

        /// <summary>
        /// The suggestion is removed from the version even when no page matches its page number.
        /// </summary>
        public void RemoveSuggestion(ReviewItemSuggestion reviewItemSuggestion)
        {
            if (StatementPages.TryGetValue(reviewItemSuggestion.PageNumber, out var item))
            {
                item.RemoveReviewItemSuggestion(reviewItemSuggestion);
            }

            PribevioVersion.RemoveSuggestion(reviewItemSuggestion);
        }

        /// <summary>
        /// Passing a null item skips the selection step, so this only reads the page's current
        /// selection.
        /// </summary>
        public virtual bool TryGetSelectedReviewItems(int pageNumber, out IEnumerable<ReviewItem> reviewItems)
        {
            return TrySetSelectedReviewItems(pageNumber, null, out reviewItems);
        }

        /// <summary>
        /// Returns false with an empty sequence when the page is missing, when SelectItemByCtrl
        /// refuses the item, or when the page has nothing selected. Otherwise it returns true only
        /// if the selected tickmarks map to at least one review item.
        /// </summary>
        public virtual bool TrySetSelectedReviewItems(int pageNumber, ReviewItem item, out IEnumerable<ReviewItem> reviewItems)
        {
            if (!StatementPages.TryGetValue(pageNumber, out var page))
            {
                reviewItems = Enumerable.Empty<ReviewItem>();
                return false;
            }

            if (item != null && !page.SelectItemByCtrl(item))
            {
                reviewItems = Enumerable.Empty<ReviewItem>();
                return false;
            }

            if (!page.HasSelectedItems())
            {
                reviewItems = Enumerable.Empty<ReviewItem>();
                return false;
            }

            reviewItems = page.GetSelectedTickmarksToReviewItem();
            return reviewItems.Any();
        }

        /// <summary>
        /// Gets the indexed value.
        /// </summary>
        public IndexValue<decimal> GetIndexedValue(StatementPoint statementPoint)
        {
			if (StatementPages.TryGetValue(statementPoint.Page, out var page))
			{
                return page.GetIndexedValue(statementPoint);
			}

            return null;
        }

        /// <summary>
        /// Converts the index value's location into a ReviewSnip, keeps its angle, and wraps it as
        /// a Suggestion-status suggestion on the current-year document with OriginalSuggestion
        /// false. The result is returned without being added to any page or to the version.
        /// </summary>
        public ReviewItemSuggestion CreateReviewItemSuggestionFromIndex(IndexValue<decimal> indexValue, ReviewType reviewType)
        {
            var newSuggestion =
                (ReviewSnip)indexValue.IndexedLocation.ConvertToSnip(typeof(ReviewSnip));
            newSuggestion.Angle = indexValue.IndexedLocation.Angle;

            return new ReviewItemSuggestion(
                reviewType,
                indexValue.Value,
                newSuggestion,
                ReviewStatus.Suggestion,
                null,
                PribevioVersion.CurrentYearDocument)
            {
                OriginalSuggestion = false
            };
        }

        /// <summary>
        /// Hook that runs first in the protected AddReviewItem, before the stamp text is set and
        /// before the page receives the item. The base version adds the item to PribevioVersion.
        /// </summary>
        protected virtual void BeforeAddingNewItem(ReviewItem newReviewItem)
        {
            PribevioVersion.AddReviewItem(newReviewItem);
        }

        /// <summary>
        /// Throws for a null item, and throws KeyNotFoundException when the item's PageNumber has
        /// no page.
        /// </summary>
        public virtual void AddReviewItem(ReviewItem newReviewItem)
        {
            if (newReviewItem == null)
            {
                throw new System.NullReferenceException("newReviewItem");
            }

            AddReviewItem(newReviewItem, this.StatementPages[newReviewItem.PageNumber]);
        }

        protected virtual void AddReviewItem(ReviewItem newReviewItem, IStatementPage statementPage)
        {
            if (newReviewItem == null)
            {
                throw new System.NullReferenceException("newReviewItem");
            }

            if (statementPage == null)
            {
                throw new System.NullReferenceException("statementPage");
            }

            // The hook runs before the stamp lookup, so an override sees the Text the caller set.
            BeforeAddingNewItem(newReviewItem);


            // Any Text the caller set is replaced here. When the service returns no stamp, Text
            // becomes null.
            newReviewItem.Text = this.tickmarkStampService.GetStampForTickmark(newReviewItem)?.Text;

            statementPage.AddReviewItem(newReviewItem);
            PribevioVersion.AddReviewItem(newReviewItem);
        }

        /// <summary>
        /// Updates the given reviewItem to that page.
        /// </summary>
        public virtual void UpdateReviewItem(ReviewItem reviewItem)
        {
            if (StatementPages == null || StatementPages.Any() == false)
            {
                return;
            }

            // The page is updated and the callback raised before the version's entry is replaced
            // by removing and re-adding the same item. An item whose page is unknown is left
            // untouched everywhere.
            if (StatementPages.TryGetValue(reviewItem.PageNumber, out var page))
            {
                page.UpdateReviewItem(reviewItem);
                OnReviewItemUpdated?.Invoke(reviewItem);
                PribevioVersion.RemoveReviewItem(reviewItem);
                PribevioVersion.AddReviewItem(reviewItem);
            }
        }

        /// <summary>
        /// A null list throws. Each item is updated on its own, so items on unknown pages are
        /// skipped silently.
        /// </summary>
        public void UpdateReviewItems(List<ReviewItem> updatedReviewItems)
        {
            if (updatedReviewItems == null)
            {
                throw new System.NullReferenceException("updatedReviewItems");
            }

            foreach (var item in updatedReviewItems)
            {
                UpdateReviewItem(item);
            }
        }

        /// <summary>
        /// Both out lists are always new instances. They stay empty when false is returned, which
        /// happens when the page is missing or reports a suggestion count of zero.
        /// </summary>
        public bool TryApplySuggestionsToPage(int pageNumber, out List<ReviewItemSuggestion> appliedSuggestions, out List<ReviewItem> appliedTickmarks)
        {
            appliedSuggestions = new List<ReviewItemSuggestion>();
            appliedTickmarks = new List<ReviewItem>();
            if (StatementPages.TryGetValue(pageNumber, out var page))
            {
                if (page.GetSuggestionCount() == 0)
                {
                    return false;
                }


                // Each active suggestion becomes an item with its default comment and is recorded
                // in both lists in the same order, so appliedSuggestions[i] produced
                // appliedTickmarks[i].
                var suggestions = page.GetActiveSuggestions();
                foreach (var suggestion in suggestions)
                {
                    var reviewItem = new ReviewItem(suggestion, PribevioVersion.CurrentYearDocument, PribevioVersion.CurrentYearDocument, null)
                    {
                        Comment = suggestion.GetDefaultComment()
                    };
                    appliedSuggestions.Add(suggestion);
                    appliedTickmarks.Add(reviewItem);
                    AddReviewItem(reviewItem, page);
                    PribevioVersion.AddReviewItem(reviewItem);
                    OnReviewItemAdded?.Invoke(reviewItem);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the single suggestion found at the point. Returns false with both outs null when
        /// the page is missing or has no suggestion there; on success the item carries its default
        /// comment and both the add and manually-applied callbacks fire.
        /// </summary>
        public bool TryApplySuggestion(StatementPoint statementPoint, out ReviewItemSuggestion appliedSuggestion, out ReviewItem reviewItem)
        {
            appliedSuggestion = null;
            reviewItem = null;
            if (StatementPages.TryGetValue(statementPoint.Page, out var page))
            {
                appliedSuggestion = page.GetSuggestion(statementPoint);
                if (appliedSuggestion != null)
                {
                    reviewItem = new ReviewItem(appliedSuggestion, PribevioVersion.CurrentYearDocument, PribevioVersion.CurrentYearDocument, null);
                    reviewItem.TargetLocation =
                        new RectangleF(reviewItem.TargetLocation.X, reviewItem.TargetLocation.Y,
                            reviewItem.TargetLocation.Width, reviewItem.TargetLocation.Height);
                    reviewItem.Comment = reviewItem.GetDefaultComment();
                    AddReviewItem(reviewItem, page);
                    OnReviewItemAdded?.Invoke(reviewItem);
                    OnReviewItemSuggestionManuallyApplied?.Invoke(reviewItem);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches pages in ascending number from pageNumber upward, then wraps round to the lower
        /// pages, returning the first active suggestion found. For example, with pages 1, 3 and 5
        /// and pageNumber 4 it checks 5, then 1, then 3; pageNumber 3 would start at 3 itself.
        /// </summary>
        public ReviewItemSuggestion GetFirstSuggestionAfterPage(int pageNumber)
        {
            var pages = StatementPages.Keys.ToArray();
            if (pages.Length == 0)
            {
                return null;
            }

            // Dictionary key order is not sorted order, so the keys are sorted before the scan.
            System.Array.Sort(pages);

            ReviewItemSuggestion foundSuggestion = null;

            for (var i = 0; i < pages.Length; i++)
            {
                if (pages[i] < pageNumber)
                {
                    continue;
                }

                foundSuggestion = StatementPages[pages[i]].GetActiveSuggestions().FirstOrDefault();
                if (foundSuggestion != null)
                {
                    break;
                }
            }

            // Null at this point means no page from pageNumber upward has an active suggestion, so
            // the search continues below pageNumber.
            if (foundSuggestion != null)
            {
                return foundSuggestion;
            }

            // This second pass stops at the first page not below pageNumber, so it covers only the
            // pages the first pass skipped.
            for (var i = 0; i < pages.Length && pages[i] < pageNumber; i++)
            {
                foundSuggestion = StatementPages[pages[i]].GetActiveSuggestions().FirstOrDefault();
                if (foundSuggestion != null)
                {
                    break;
                }
            }

            return foundSuggestion;
        }

        /// <summary>
        /// Makes a 10 by 10 snip at position on the given page of the current-year document, then a
        /// Comment-status item whose TargetLocation spans the snip's corners. The type argument
        /// replaces the ReviewType.Comment passed to the constructor.
        /// </summary>
        public ReviewItem AddComment(string comment, int pageNumber, PointF position, ReviewType type)
        {
            var doc = this.PribevioVersion.CurrentYearDocument;
            var snip = (ReviewSnip)Snip.CreateSnipFromRectangle(typeof(ReviewSnip), new RectangleF(position, new SizeF(10, 10)), doc.Guid, doc.FileName, pageNumber);
            var commentTickmark = new ReviewItem(ReviewType.Comment, 0, snip, ReviewStatus.Comment, null, doc, null)
            {
                TargetLocation = new RectangleF(snip.X1, snip.Y1, snip.X2 - snip.X1, snip.Y2 - snip.Y1),
                Comment = comment,
                Type = type
            };

            // This goes through the public AddReviewItem, so an unknown page number throws before
            // any callback fires.
            this.AddReviewItem(commentTickmark);
            this.OnReviewItemAdded?.Invoke(commentTickmark);
            return commentTickmark;
        }

        /// <summary>
        /// Puts an existing Comment-status item on its page only: the item is not stored in the
        /// version, not stamped and not announced. Other statuses and unknown pages are ignored,
        /// and a null comment throws.
        /// </summary>
        public void AddCommentTickmark(ReviewItem comment)
        {
            if (comment == null)
            {
                throw new System.NullReferenceException("comment");
            }

            if (comment.Status != ReviewStatus.Comment)
            {
                return;
            }


            if (StatementPages == null || StatementPages.Any() == false)
            {
                return;
            }

            if (StatementPages.TryGetValue(comment.PageNumber, out var page))
            {
                page.AddReviewItem(comment);
            }
        }

        /// <summary>
        /// For most statuses this returns the active suggestions with that status from every page.
        /// For Accepted it also adds CrossAdd drafts whose Deviation is non-zero, whether positive
        /// or negative.
        /// </summary>
        public List<ReviewItemSuggestion> GetSuggestionsByStatus(ReviewStatus status)
        {
            var suggestionList = new List<ReviewItemSuggestion>();
            foreach (var page in StatementPages.Values)
            {
                var suggestions = page.GetActiveSuggestions();
                suggestionList.AddRange(suggestions.Where(s => s.Status == status));

                if (status != ReviewStatus.Accepted)
                {
                    continue;
                }

                // put also material differences in suggestions list
                var differences = suggestions.Where(s =>
                {
                    return s.Type == ReviewType.CrossAdd &&
                           s.Status == ReviewStatus.Draft &&
                           System.Math.Abs(s.Deviation) > 0;
                });

                suggestionList.AddRange(differences);
            }

            return suggestionList;
        }

        /// <summary>
        /// Clears the CTRL selected item.
        /// </summary>
        /// <param name="pageNumber"></param>
        public virtual void ClearCtrlSelectedItem(int pageNumber)
        {
            // A missing page or a null page entry is ignored.
            if (StatementPages.TryGetValue(pageNumber, out var page))
            {
                page?.ClearSelectedTickmarks();
            }
        }

        /// <summary>
        /// Only a PyStatementPage gets hover handling: it marks the items under the point, tries to
        /// pick a draggable item under the cursor, and returns true. Any other page type, or a
        /// missing page, returns false.
        /// </summary>
        public virtual bool TrySetHoverState(StatementPoint statementPoint)
        {
            if (StatementPages.TryGetValue(statementPoint.Page, out var page))
            {
                if (page is Pages.PY.PyStatementPage pyStatementPage)
                {
                    pyStatementPage.HoverItems(statementPoint);
                    pyStatementPage.TrySelectDraggableItemUnderCursor();
                    return true;
                }
            }

            return false;
        }
    }
}
