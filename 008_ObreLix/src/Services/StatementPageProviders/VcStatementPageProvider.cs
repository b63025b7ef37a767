/*
 * Builds and holds drawable statement pages for a current and a previous version, keyed by page
 * number from 1, and routes review items, changes, selections and comments to the page they belong
 * to. SetVersion must run first, because every other member that uses the page dictionaries reads
 * them without a null check. Internal-consistency items also mark their context items as linked
 * references on the pages those items point to. Changes fill a scrollbar highlight list for each
 * version, and removals, updates and new comments reach subscribers through the three Action
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using ObreLix.Models.Drawing;
using ObreLix.Models.Drawing.Pages;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Pages.VC;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Services.Logging;
using ObreLix.Views.Controls;
using QualeZo.Models;
using QualeZo.Services;

namespace ObreLix.Services.StatementPageProviders
{
    public class VcStatementPageProvider : IVcStatementPageProvider, IVcReviewItemChangeSubscriber
    {
        private readonly ILogger logger;
        private readonly IDrawableItemsFactory drawableItemsFactory;
        /// <summary>
        /// Maps page number to page for the current version. SetVersion replaces it wholesale, so
        /// pages built earlier no longer receive any updates.
        /// </summary>
        private Dictionary<int, VcStatementPage> currentVersionPages;
        private Dictionary<int, VcStatementPage> referenceVersionPages;
        /// <summary>
        /// Null until AddChangesToCurrentPages or AddChangesToReferencePages runs, and the getters
        /// return an empty list until then.
        /// </summary>
        private List<ScrollbarHighlight> currentVersionScrollbar;
        private List<ScrollbarHighlight> previousVersionScrollbar;

        private PRIBEVIOVersion currentVersion;
        private PRIBEVIOVersion previousVersion;

        public Action<ReviewItem> OnVcCommentAdded { get; set; }

        public Action<ReviewItem> OnReviewItemRemoved { get; set; }

        public Action<ReviewItem> OnReviewItemUpdated { get; set; }

        public VcStatementPageProvider(IDrawableItemsFactory drawableItemsFactory, ILogger logger)
        {
            this.drawableItemsFactory = drawableItemsFactory;
            this.logger = logger;
        }

        public void AddReviewItem(ReviewItem reviewItem)
        {
            // An item whose page is not in the current version is not drawn, but its context items
            // are still processed below.
            if (currentVersionPages.TryGetValue(reviewItem.PageNumber, out var vcStatementPage))
            {
                vcStatementPage.AddReviewItem(reviewItem);
            }

            // Only internal-consistency items add linked references, so other types stop after
            // being placed on their own page.
            if (reviewItem.Type != ReviewType.InternalConsistency)
            {
                return;
            }

            foreach (var reference in reviewItem.ContextItems)
            {
                if (currentVersionPages.TryGetValue(reference.PageNumber, out var statementPage))
                {
                    statementPage.AddLinkedReferences(reference);
                }
            }
        }

        /// <summary>
        /// suppressEvent defaults to true, so a single removal is silent, and OnReviewItemRemoved
        /// fires only when the page exists. Linked references are removed for every item type,
        /// unlike AddReviewItem, which adds them only for internal-consistency items.
        /// </summary>
        public void RemoveReviewItem(ReviewItem reviewItem, bool suppressEvent = true)
        {
            if (currentVersionPages.TryGetValue(reviewItem.PageNumber, out var vcStatementPage))
            {
                vcStatementPage.RemoveReviewItem(reviewItem);
                if (!suppressEvent)
                {
                    OnReviewItemRemoved?.Invoke(reviewItem);
                }
            }

            foreach (var reference in reviewItem.ContextItems)
            {
                if (currentVersionPages.TryGetValue(reference.PageNumber, out var statementPage))
                {
                    statementPage.RemoveLinkedReferences(reference);
                }
            }
        }

        /// <summary>
        /// Each item is taken off its page with the removal event raised, then removed from the
        /// current version's model, so both the drawn page and the model lose it.
        /// </summary>
        public void RemoveReviewItems(List<ReviewItem> reviewItems)
        {
            if (reviewItems == null)
            {
                throw new NullReferenceException(nameof(reviewItems));
            }

            foreach (var reviewItem in reviewItems)
            {
                RemoveReviewItem(reviewItem, suppressEvent: false);
                currentVersion.RemoveReviewItem(reviewItem);
            }
        }

        /// <summary>
        /// Follows the same flow as AddReviewItem: the page updates its copy, and the context items
        /// of internal-consistency items are added again as linked references on their pages.
        /// </summary>
        public void UpdateReviewItem(ReviewItem reviewItem, bool suppressEvent = true)
        {
            if (currentVersionPages.TryGetValue(reviewItem.PageNumber, out var vcStatementPage))
            {
                vcStatementPage.UpdateReviewItem(reviewItem);
                if (!suppressEvent)
                {
                    OnReviewItemUpdated?.Invoke(reviewItem);
                }
            }

            if (reviewItem.Type != ReviewType.InternalConsistency)
            {
                return;
            }

            foreach (var reference in reviewItem.ContextItems)
            {
                if (currentVersionPages.TryGetValue(reference.PageNumber, out var statementPage))
                {
                    statementPage.AddLinkedReferences(reference);
                }
            }
        }

        /// <summary>
        /// Each item raises OnReviewItemUpdated. Unlike RemoveReviewItems, this method does not
        /// change the current version model.
        /// </summary>
        public void UpdateReviewItems(List<ReviewItem> updatedReviewItems)
        {
            if (updatedReviewItems == null)
            {
                throw new NullReferenceException(nameof(updatedReviewItems));
            }

            foreach (var updatedReviewItem in updatedReviewItems)
            {
                UpdateReviewItem(updatedReviewItem, suppressEvent: false);
            }
        }

        /// <summary>
        /// Both dictionaries are rebuilt from scratch, and the scrollbar lists stay as they were
        /// until the next AddChanges call.
        /// </summary>
        public void SetVersion(PRIBEVIOVersion current, PRIBEVIOVersion previous)
        {
            currentVersion = current;
            previousVersion = previous;
            currentVersionPages = new Dictionary<int, VcStatementPage>();
            CreateStatementPages(current, currentVersionPages);

            referenceVersionPages = new Dictionary<int, VcStatementPage>();
            CreateStatementPages(previous, referenceVersionPages);
        }

        public void AddChangesToCurrentPages(List<Change> changes)
        {
            try
            {
                // The list is replaced on each call, so highlights from an earlier call are
                // dropped even if this call fails.
                currentVersionScrollbar = new List<ScrollbarHighlight>();
                foreach (var change in changes)
                {
                    if (change.Location == null)
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Error, "Change location is null on $" + nameof(AddChangesToCurrentPages), null));
                        continue;
                    }

                    var changeLocation = change.Location;
                    // A change with no location, or on a page outside the current version, is
                    // logged and skipped, and the remaining changes are still placed.
                    if (!currentVersionPages.TryGetValue(changeLocation.PageNumber, out var vcStatementPage))
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Error, "Page was not found on $" + nameof(AddChangesToCurrentPages), null));
                        continue;
                    }

                    vcStatementPage.AddChange(change);
                    // The page count passed is the version's total number of pages, not the page
                    // number of the change.
                    currentVersionScrollbar.Add(drawableItemsFactory.CreateScrollbarHighlight(change, currentVersionPages.Count));
                }
            }
            catch (Exception exception)
            {
                // The exception is logged and swallowed, so the scrollbar keeps the highlights
                // added before the change that failed.
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $" + nameof(AddChangesToCurrentPages), exception));
            }
        }

        public void AddChangesToReferencePages(List<Change> changes)
        {
            try
            {
                previousVersionScrollbar = new List<ScrollbarHighlight>();
                foreach (var change in changes)
                {
                    if (change.Location == null)
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Error, "Change location is null on $" + nameof(AddChangesToReferencePages), null));
                        continue;
                    }

                    var changeLocation = change.Location;
                    // Works the same way as the current-version method, but against the reference
                    // pages and the previous-version scrollbar.
                    if (!referenceVersionPages.TryGetValue(changeLocation.PageNumber, out var vcStatementPage))
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Error, "Page was not found on $" + nameof(AddChangesToReferencePages), null));
                        continue;
                    }

                    vcStatementPage.AddChange(change);
                    previousVersionScrollbar.Add(drawableItemsFactory.CreateScrollbarHighlight(change, referenceVersionPages.Count));
                }
            }
            catch (Exception exception)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $" + nameof(AddChangesToReferencePages), exception));
            }
        }

        public List<ScrollbarHighlight> GetCurrentVersionScrollbar()
        {
            if (currentVersionScrollbar == null)
            {
                return new List<ScrollbarHighlight>();
            }

            // The live list is returned, so a caller that changes it changes the provider's state,
            // while the empty fallback is a new list on each call.
            return currentVersionScrollbar;
        }

        public List<ScrollbarHighlight> GetPreviousVersionScrollbar()
        {
            if (previousVersionScrollbar == null)
            {
                return new List<ScrollbarHighlight>();
            }

            return previousVersionScrollbar;
        }

        public Dictionary<int, IBaseDrawablePage> GetCurrentVersionPages()
        {
            // A new dictionary is built on each call. It holds the same page objects, typed as
            // IBaseDrawablePage.
            return currentVersionPages.ToDictionary(kv => kv.Key, kv => (IBaseDrawablePage)kv.Value);
        }

        public Dictionary<int, IBaseDrawablePage> GetReferenceVersionPages()
        {
            return referenceVersionPages.ToDictionary(kv => kv.Key, kv => (IBaseDrawablePage)kv.Value);
        }

        private void CreateStatementPages(PRIBEVIOVersion pribevioVersion, Dictionary<int, VcStatementPage> statementPages)
        {
            var internalConsistencyContextItemsForPage = new Dictionary<int, List<ReviewContextItem>>();
            // Pages run from 1 to the document's page count inclusive, and context items pointing
            // outside that range are never collected. In a 3-page document, a context item on page
            // 2 goes into page 2's list, while one on page 5 is dropped.
            for (int i = 1; i <= pribevioVersion.CurrentYearDocument.GetNumPages(); i++)
            {
                foreach (var ic in pribevioVersion.InternalConsistencyReviewItems)
                {
                    foreach (var reference in ic.ContextItems)
                    {
                        if (i != reference.PageNumber)
                        {
                            continue;
                        }

                        // This check is a key lookup: the first context item for a page creates
                        // its list, and later ones are appended to it.
                        bool contains = internalConsistencyContextItemsForPage.Any(x => x.Key == reference.PageNumber);
                        if (contains)
                        {
                            internalConsistencyContextItemsForPage[reference.PageNumber].Add(reference);
                        }
                        else
                        {
                            internalConsistencyContextItemsForPage.Add(reference.PageNumber, new List<ReviewContextItem> { reference });
                        }
                    }
                }

                // Each page receives the version's full review lists, not lists filtered down to
                // that page.
                statementPages.Add(i, new VcStatementPage(
                    drawableItemsFactory,
                    i,
                    pribevioVersion.MathematicalAccuracyReviewItems,
                    pribevioVersion.PriorYearConsistencyReviewItems,
                    pribevioVersion.InternalConsistencyReviewItems,
                    pribevioVersion.CommentsReviewItems));
            }

            // Context items are attached only after all pages exist, and a page with no
            // internal-consistency references gets no SetContextItems call.
            foreach (var internalConsistencyContextItem in internalConsistencyContextItemsForPage)
            {
                if (statementPages.TryGetValue(internalConsistencyContextItem.Key, out var statementPage))
                {
                    statementPage.SetContextItems(internalConsistencyContextItem.Value);
                }
            }
        }

        public ReviewItem GetReviewItem(StatementPoint statementPoint)
        {
            if (statementPoint.Equals(null))
            {
                return null;
            }

            // Only the current version is searched, and a point on a page with no page object
            // yields null.
            if (currentVersionPages.TryGetValue(statementPoint.Page, out var vcStatementPage))
            {
                return vcStatementPage.GetReviewItem(statementPoint);
            }

            return null;
        }

        public ReviewItem GetReviewItemFromTarget(StatementPoint statementPoint)
        {
            if (currentVersionPages.TryGetValue(statementPoint.Page, out var vcStatementPage))
            {
                return vcStatementPage.GetReviewItemByTarget(statementPoint);
            }

            return null;
        }

        public virtual bool TryGetSelectedReviewItems(int pageNumber, out IEnumerable<ReviewItem> reviewItems)
        {
            // Passing no item turns this call into a read of the page's existing selection.
            return TrySetSelectedReviewItems(pageNumber, null, out reviewItems);
        }

        public virtual bool TrySetSelectedReviewItems(int pageNumber, ReviewItem item, out IEnumerable<ReviewItem> reviewItems)
        {
            if (!currentVersionPages.TryGetValue(pageNumber, out var vcStatementPage))
            {
                reviewItems = Enumerable.Empty<ReviewItem>();
                return false;
            }

            // When an item is given, the page tries to add it to the Ctrl selection. If that
            // fails, the result is empty and false, even when other items were already selected.
            if (item != null && !vcStatementPage.SelectItemByCtrl(item))
            {
                reviewItems = Enumerable.Empty<ReviewItem>();
                return false;
            }

            if (!vcStatementPage.HasSelectedItems())
            {
                reviewItems = Enumerable.Empty<ReviewItem>();
                return false;
            }

            // Returns true only when the selected tickmarks map to at least one review item, and
            // reviewItems is set to a non-null sequence on every path.
            reviewItems = vcStatementPage.GetSelectedTickmarksToReviewItem();
            return reviewItems.Any();
        }

        public void ClearCtrlSelectedItem(int pageNumber)
        {
            if (currentVersionPages.TryGetValue(pageNumber, out var vcStatementPage) && vcStatementPage != null)
            {
                vcStatementPage.ClearSelectedTickmarks();
            }
        }

        public void RemoveNonTransferredItem(ReviewItem reviewItem)
        {
            // Only the previous version's non-transferred list changes here; no page or event is
            // touched.
            previousVersion.NonTransferredTickmarks.Remove(reviewItem);
        }

        public ReviewItem AddComment(string comment, int pageNumber, PointF position)
        {
            IPribevioDocument pribevioDocument = currentVersion.CurrentYearDocument;
            // The comment marker is a 10 by 10 snip anchored at the given position on the
            // current-year document.
            var reviewSnip = (ReviewSnip)QualeZo.Models.Snip.CreateSnipFromRectangle(typeof(ReviewSnip), new RectangleF(position, new SizeF(10f, 10f)), pribevioDocument.Guid, pribevioDocument.FileName, pageNumber);
            reviewSnip.ReviewType = ReviewType.Comment;

            var reviewItem = new ReviewItem(ReviewType.Comment, 0, reviewSnip, ReviewStatus.Accepted, null, pribevioDocument, null);
            // The target rectangle is rebuilt from the snip's corners, so its width is X2 minus X1
            // and its height is Y2 minus Y1.
            reviewItem.TargetLocation = new RectangleF(reviewSnip.X1, reviewSnip.Y1, reviewSnip.X2 - reviewSnip.X1, reviewSnip.Y2 - reviewSnip.Y1);
            reviewItem.Comment = comment;
            // The item is added to the version model before the page, and subscribers are told
            // last, once both hold it. Because it is a comment, AddReviewItem adds no linked
            // references for it.
            currentVersion.AddReviewItem(reviewItem);
            AddReviewItem(reviewItem);

            OnVcCommentAdded?.Invoke(reviewItem);
            return reviewItem;
        }
    }
}
