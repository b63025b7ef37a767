/*
 * Holds one document's review state: active review items, removed and non-transferable items,
 * suggestions and removed suggestions, each in its own XML-backed GroupNode, plus a cached list of
 * suggestions that no active item of the same type overlaps. The create, apply and remove methods
 * keep that cache, the XML refresh requests and the grouped-tickmark pages in step. They then
 * announce the outcome through TickmarksChanged as Remove, Create or Update events. Per-item and
 * grouped-storage events are forwarded through the same event, and exceptions in the handlers are
 * logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Serialization.Xml;
using QualeZo.Extensions;
using QualeZo.Indexes;
using QualeZo.Interfaces;
using QualeZo.Models.Documents;
using QualeZo.Resources;
using log4net;

namespace QualeZo.Models.FinancialStatements.ReviewItems
{
    public class ReviewItemStorage : IReviewItemStorage
    {
        public delegate void TickmarksChangedHandler(object sender, TickmarksChangedArgs args);

        /// <summary>
        /// Only items of these types are grouped: a create, a remove or a Status change on one of
        /// them recalculates its page of grouped tickmarks, and ApplySuggestions rebuilds all
        /// groups for this type.
        /// </summary>
        public static readonly ImmutableList<ReviewType> GroupedReviewTypes = ImmutableList.Create(ReviewType.PreviousYearConsistency);

        public static readonly ImmutableList<ReviewType> ReviewTypesWithOrientation = ImmutableList.Create(ReviewType.MathematicalAccuracy);

        public static readonly ImmutableList<ReviewType> ReviewTypesWithTickmarkedReferences = ImmutableList.Create(ReviewType.InternalConsistency);

        private GroupNode<ReviewItem> reviewItems;

        private GroupNode<ReviewItem> removedReviewItems;

        private GroupNode<ReviewItemSuggestion> removedReviewItemSuggestions;

        private GroupNode<ReviewItemSuggestion> reviewItemSuggestions;

        /// <summary>
        /// Derived cache that holds the suggestions with no active review item of the same type
        /// overlapping them on their page. Creating, applying or removing items edits it in place,
        /// while the constructor and deserialization rebuild it whole.
        /// </summary>
        private List<ReviewItemSuggestion> suggestionsWithoutTickmarks;

        private GroupNode<ReviewItem> nonTransferableReviewItems;

        private readonly IFSSMetricLogger metricLogger;

        public IEnumerable<ReviewItem> ReviewItems => reviewItems?.Values;

        public IEnumerable<ReviewItem> RemovedReviewItems => removedReviewItems?.Values;

        public IEnumerable<ReviewItemSuggestion> RemovedReviewItemSuggestions => removedReviewItemSuggestions?.Values;

        public IEnumerable<ReviewItemSuggestion> ReviewItemSuggestions => reviewItemSuggestions;

        public IEnumerable<ReviewItem> NonTransferableReviewItems => nonTransferableReviewItems?.Values;

        public IGroupedTickmarkStorage GroupedTickmarkStorage { get; }

        public event TickmarksChangedHandler TickmarksChanged;

        /// <summary>
        /// The whole-number deviation threshold last applied by
        /// FilterMathematicalAccuracySuggestions. It is also formatted into the filter comment
        /// whenever a filtered suggestion's comment is set.
        /// </summary>
        public int FilterValue { get; set; }

        /// <summary>
        /// Builds empty groups for every collection, all stamped with the same version, and a new
        /// grouped tickmark storage, then defers to the full constructor.
        /// </summary>
        public ReviewItemStorage(PRIBEVIOVersion version, IFSSMetricLogger _metricLogger, int filterValue = 0)
            : this(new GroupNode<ReviewItem>(ReviewItem.GroupXMLName, ReviewItem.XMLName, version), new GroupNode<ReviewItem>(ReviewItem.GroupXMLNameRemoved, ReviewItem.XMLName, version), new GroupNode<ReviewItem>(ReviewItem.GroupXMLNameNonTransferable, ReviewItem.XMLName, version), new GroupNode<ReviewItemSuggestion>(ReviewItemSuggestion.GroupXMLName, ReviewItemSuggestion.XMLName, version), new GroupNode<ReviewItemSuggestion>(ReviewItemSuggestion.GroupXMLNameRemoved, ReviewItemSuggestion.XMLName, version), new GroupedTickmarkStorage(version), _metricLogger, filterValue)
        {
        }

        /// <summary>
        /// Takes the groups as given and subscribes to the grouped storage so that its events are
        /// re-raised from here. The items already in the groups are not subscribed here. The cache
        /// is built last because it compares suggestions against reviewItems.
        /// </summary>
        public ReviewItemStorage(GroupNode<ReviewItem> reviewItems, GroupNode<ReviewItem> removedReviewItems, GroupNode<ReviewItem> nonTransferableReviewItems, GroupNode<ReviewItemSuggestion> reviewItemSuggestions, GroupNode<ReviewItemSuggestion> removedReveiewItemSuggestions, IGroupedTickmarkStorage groupedTickmarkStorage, IFSSMetricLogger metricLogger, int filterValue = 0)
        {
            this.reviewItems = reviewItems;
            this.removedReviewItems = removedReviewItems;
            this.nonTransferableReviewItems = nonTransferableReviewItems;
            this.reviewItemSuggestions = reviewItemSuggestions;
            removedReviewItemSuggestions = removedReveiewItemSuggestions;
            GroupedTickmarkStorage = groupedTickmarkStorage;
            GroupedTickmarkStorage.TickmarksChanged += GroupedTickmarkStorage_TickmarksChanged;
            FilterValue = filterValue;
            this.metricLogger = metricLogger;
            RefreshSuggestionsWithoutTickmarks();
        }

        public void DeserializeFromXML(IDocument document, IDocument pyDocument, Serializable parent, XElement parentElement)
        {
            // All five groups are parsed before any field is replaced, so an exception while
            // parsing leaves the current state in place.
            GroupNode<ReviewItem> reviewItems = ReviewItem.FromXMLGroup(document, pyDocument, parent, XmlSerializationHelpers.GetElementByName(parentElement, ReviewItem.GroupXMLName), ReviewItem.GroupXMLName);
            GroupNode<ReviewItem> removedReviewItems = ReviewItem.FromXMLGroup(document, pyDocument, parent, XmlSerializationHelpers.GetElementByName(parentElement, ReviewItem.GroupXMLNameRemoved), ReviewItem.GroupXMLNameRemoved);
            GroupNode<ReviewItem> nonTransferableReviewItems = ReviewItem.FromXMLGroup(document, pyDocument, parent, XmlSerializationHelpers.GetElementByName(parentElement, ReviewItem.GroupXMLNameNonTransferable), ReviewItem.GroupXMLNameNonTransferable);
            GroupNode<ReviewItemSuggestion> reviewItemSuggestions = ReviewItemSuggestion.FromXMLGroup(document, pyDocument, parent, XmlSerializationHelpers.GetElementByName(parentElement, ReviewItemSuggestion.GroupXMLName), ReviewItemSuggestion.GroupXMLName);
            GroupNode<ReviewItemSuggestion> removedReveiewItemSuggestions = ReviewItemSuggestion.FromXMLGroup(document, pyDocument, parent, XmlSerializationHelpers.GetElementByName(parentElement, ReviewItemSuggestion.GroupXMLNameRemoved), ReviewItemSuggestion.GroupXMLNameRemoved);
            // Each old group is detached from serialization before the new one takes its place, so
            // the old elements are not written out alongside the new ones.
            if (ReviewItems != null)
            {
                this.reviewItems.RemoveFromSerialization();
            }
            this.reviewItems = reviewItems;
            foreach (ReviewItem item in this.reviewItems)
            {
                // Loaded items get the forwarding handler so that their later edits reach
                // TickmarksChanged, as items created at runtime do.
                item.TickmarkChanged += ReviewItem_TickmarkChanged;
            }
            if (RemovedReviewItems != null)
            {
                this.removedReviewItems.RemoveFromSerialization();
            }
            this.removedReviewItems = removedReviewItems;
            // Removed suggestions are swapped in, but their items get no TickmarkChanged handler.
            if (RemovedReviewItemSuggestions != null)
            {
                removedReviewItemSuggestions.RemoveFromSerialization();
            }
            removedReviewItemSuggestions = removedReveiewItemSuggestions;
            foreach (ReviewItem removedReviewItem in this.removedReviewItems)
            {
                removedReviewItem.TickmarkChanged += ReviewItem_TickmarkChanged;
            }
            if (NonTransferableReviewItems != null)
            {
                this.nonTransferableReviewItems.RemoveFromSerialization();
            }
            this.nonTransferableReviewItems = nonTransferableReviewItems;
            foreach (ReviewItem nonTransferableReviewItem in this.nonTransferableReviewItems)
            {
                nonTransferableReviewItem.TickmarkChanged += ReviewItem_TickmarkChanged;
            }
            if (this.reviewItemSuggestions != null)
            {
                this.reviewItemSuggestions.RemoveFromSerialization();
            }
            this.reviewItemSuggestions = reviewItemSuggestions;
            foreach (ReviewItemSuggestion suggestion in this.reviewItemSuggestions)
            {
                suggestion.TickmarkChanged += ReviewItem_TickmarkChanged;
            }
            // Groups and the cache are rebuilt only after reviewItems and the suggestions have
            // both been replaced, since each reads the newly loaded items.
            GroupedTickmarkStorage.RecalculateAllGroups(ReviewItems);
            RefreshSuggestionsWithoutTickmarks();
        }

        public IEnumerable<ReviewItemSuggestion> GetSuggestionsWithoutTickmarks()
        {
            // Returns a copy, so callers can iterate it while this storage adds to or removes from
            // the cache.
            return suggestionsWithoutTickmarks.ToList();
        }

        /// <summary>
        /// Filters the cache, not the full suggestion group, and the result is materialized, so
        /// suggestions hidden by an overlapping item never appear.
        /// </summary>
        public IEnumerable<ReviewItemSuggestion> GetSuggestions(int page, ReviewType type)
        {
            return (from x in suggestionsWithoutTickmarks
                    where x.Type == type && x.PageNumber == page
                    select x).ToList();
        }

        public IEnumerable<ReviewItemSuggestion> GetSuggestions(ReviewType type, ReviewStatus status)
        {
            IEnumerable<ReviewItemSuggestion> source = suggestionsWithoutTickmarks.Where((ReviewItemSuggestion x) => x.Type == type);
            // A status of 0 means any status. The query is deferred and runs against the cache
            // list held at call time, so later Add or Remove calls on that list show up when it is
            // enumerated.
            if (status != 0)
            {
                source = source.Where((ReviewItemSuggestion x) => x.Status == status);
            }
            return source;
        }

        public ReviewItem ApplySuggestion(ReviewItemSuggestion suggestion, IDocument document, bool shouldRefresh = true)
        {
            // The new item gets the TickmarkChanged handler here, so its later edits raise
            // storage events.
            ReviewItem reviewItem = new ReviewItem(suggestion, document, document, reviewItems, ReviewOrientation.None);
            // Internal-consistency items get the next running index, worked out from the active
            // items only.
            if (reviewItem.Type == ReviewType.InternalConsistency)
            {
                reviewItem.Index = CalculateNewICNumber();
            }
            reviewItem.TickmarkChanged += ReviewItem_TickmarkChanged;
            reviewItems.Add(reviewItem);
            // When shouldRefresh is false the caller handles the events, the page recalculation
            // and the XML refresh. The suggestion still leaves the cache but stays in the
            // suggestion group.
            if (shouldRefresh)
            {
                RefreshSuggestions(reviewItem);
            }
            suggestionsWithoutTickmarks.Remove(suggestion);
            return reviewItem;
        }

        public void RefreshGroupedTickmarks(ReviewItem reviewItem)
        {
            // The updator changes nothing and only reports Status. That is enough to make
            // UpdateTickmarks recalculate the item's page groups and raise an Update event naming
            // Status.
            if (reviewItem.Type == ReviewType.PreviousYearConsistency)
            {
                UpdateTickmarks(new List<ITickmark> { reviewItem }, (ITickmark t) => (!(t is ReviewItem)) ? null : new string[1] { "Status" }, recalculatePageRequired: true);
            }
        }

        public void RefreshSuggestions(ReviewItem reviewItem)
        {
            // Searches the full suggestion group, not just the cache, and takes the first
            // suggestion of the same type whose target overlaps the item. With no match, no event,
            // recalculation or refresh takes place.
            ReviewItemSuggestion suggestion = ReviewItemSuggestions.FirstOrDefault((ReviewItemSuggestion s) => s.Type == reviewItem.Type && s.Target.OverlapsSnip(reviewItem.Target));
            if (suggestion != null)
            {
                // Remove is raised before Create, so listeners drop the suggestion's tickmark
                // before drawing the item that replaces it.
                this.TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(new List<ITickmark> { suggestion }, ItemChange.Remove));
                this.TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(new List<ITickmark> { reviewItem }, ItemChange.Create));
                GroupedTickmarkStorage.RecalculatePage(suggestion.Target.PageNumber, ReviewItems.Where((ReviewItem item) => item.PageNumber == suggestion.Target.PageNumber));
                reviewItems.RequestRootXMLRefresh();
            }
        }

        public void ApplySuggestions(IEnumerable<ReviewItemSuggestion> suggestions, IDocument document, ReviewType reviewType)
        {
            List<ITickmark> addedTickmarks = new List<ITickmark>();
            // Each item joins reviewItems before the next one is built, so internal-consistency
            // indexes keep rising: with a highest index of 4, three such suggestions get 5, 6 and
            // 7.
            foreach (ReviewItemSuggestion suggestion in suggestions)
            {
                ReviewItem reviewItem = CreateReviewItemFromSuggestion(suggestion, document);
                addedTickmarks.Add(reviewItem);
                reviewItems.Add(reviewItem);
            }
            // One Remove event for all the suggestions and one Create event for all the new items,
            // rather than a pair per suggestion.
            this.TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(suggestions.Select((ReviewItemSuggestion s) => (ITickmark)s).ToList(), ItemChange.Remove));
            this.TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(addedTickmarks, ItemChange.Create));
            // Only the grouped type needs its groups rebuilt. Other types need no page
            // recalculation here.
            if (reviewType == ReviewType.PreviousYearConsistency)
            {
                GroupedTickmarkStorage.RecalculateAllGroups(ReviewItems);
            }
            reviewItems.RequestRootXMLRefresh();
        }

        public void FilterMathematicalAccuracySuggestions(decimal filter)
        {
            // A negative threshold is rejected before FilterValue changes, so a failed call leaves
            // the earlier filter in force.
            if (filter < 0m)
            {
                throw new ArgumentOutOfRangeException("filter");
            }
            // Convert.ToInt32 rounds a decimal to the nearest whole number, with ties going to the
            // even one: 2.5 becomes 2 and 3.5 becomes 4. Values beyond the int range throw
            // OverflowException.
            FilterValue = Convert.ToInt32(filter);
            // First pass: mathematical-accuracy suggestions that were filtered but whose deviation
            // is no longer strictly inside the band of plus or minus FilterValue are unfiltered,
            // declined and get their default comment back. With FilterValue 0 every filtered
            // suggestion matches, because any deviation is either at least 0 or at most 0.
            IEnumerable<ITickmark> source = ReviewItemSuggestions.Where((ReviewItemSuggestion ris) => ris.Type == ReviewType.MathematicalAccuracy && (ris.Deviation >= (decimal)FilterValue || ris.Deviation <= (decimal)(FilterValue * -1)) && ris.HasBeenFiltered);
            UpdateTickmarks(source.ToList(), delegate(ITickmark t)
            {
                if (t is ReviewItemSuggestion reviewItemSuggestion)
                {
                    reviewItemSuggestion.HasBeenFiltered = false;
                    reviewItemSuggestion.Status = ReviewStatus.Declined;
                    reviewItemSuggestion.Comment = reviewItemSuggestion.GetDefaultComment();
                    return new string[3] { "HasBeenFiltered", "Status", "Comment" };
                }
                return null;
            }, recalculatePageRequired: false);
            // Second pass, only for a threshold above zero: every nonzero deviation within plus or
            // minus FilterValue, ends included, is marked filtered and accepted. For example, with
            // FilterValue 5 a deviation of 5 is unfiltered by the first pass, then filtered and
            // accepted again here.
            if (FilterValue > 0)
            {
                IEnumerable<ITickmark> source2 = ReviewItemSuggestions.Where((ReviewItemSuggestion ris) => ris.Type == ReviewType.MathematicalAccuracy && ris.Deviation != 0m && ris.Deviation <= (decimal)FilterValue && ris.Deviation >= (decimal)(FilterValue * -1));
                UpdateTickmarks(source2.ToList(), delegate(ITickmark t)
                {
                    if (t is ReviewItemSuggestion reviewItemSuggestion)
                    {
                        reviewItemSuggestion.HasBeenFiltered = true;
                        reviewItemSuggestion.Status = ReviewStatus.Accepted;
                        // Suggestions that were already filtered are matched again, so their
                        // comment picks up the new threshold value.
                        reviewItemSuggestion.Comment = string.Format(PRIBEVIOResources.Message_FilterData, FilterValue);
                        return new string[3] { "HasBeenFiltered", "Status", "Comment" };
                    }
                    return null;
                }, recalculatePageRequired: false);
            }
            // A single XML refresh on the suggestion group covers both passes.
            reviewItemSuggestions.RequestRootXMLRefresh();
        }

        public ReviewItem CreateReviewItem(IDocument document, IndexedLocation indexedLocation, decimal amount, ReviewType reviewType, ReviewStatus status, ReviewOrientation orientation = ReviewOrientation.None, IEnumerable<ReviewContextItem> contextItems = null, bool skipEvent = false)
        {
            // Converts the location to a ReviewSnip and carries its rotation angle over, then uses
            // the snip overload.
            ReviewSnip reviewSnip = (ReviewSnip)indexedLocation?.ConvertToSnip(typeof(ReviewSnip));
            reviewSnip.Angle = indexedLocation.Angle;
            return CreateReviewItem(document, reviewSnip, amount, reviewType, status, orientation, contextItems, skipEvent);
        }

        public ReviewItem CreateReviewItem(IDocument document, ReviewSnip target, decimal amount, ReviewType reviewType, ReviewStatus status, ReviewOrientation orientation = ReviewOrientation.None, IEnumerable<ReviewContextItem> contextItems = null, bool skipEvent = false)
        {
            // The caller's snip is changed in place so that its review type matches the new item.
            target.ReviewType = reviewType;
            ReviewItem reviewItem = new ReviewItem(reviewType, amount, target, status, reviewItems, document, null, orientation);
            if (reviewItem.Type == ReviewType.InternalConsistency)
            {
                reviewItem.Index = CalculateNewICNumber();
            }
            if (contextItems != null)
            {
                reviewItem.AddContextItems(contextItems);
            }
            reviewItem.TickmarkChanged += ReviewItem_TickmarkChanged;
            reviewItems.Add(reviewItem);
            // Only the cache is searched. A suggestion it finds is dropped from the cache even
            // when skipEvent is set, but it stays in the suggestion group.
            ReviewItemSuggestion overlappinReviewItemSuggestion = GetOverlappinReviewItemSuggestion(reviewItem);
            if (overlappinReviewItemSuggestion != null)
            {
                suggestionsWithoutTickmarks.Remove(overlappinReviewItemSuggestion);
            }
            // With skipEvent the XML refresh, both events and the page recalculation are all left
            // to the caller.
            if (!skipEvent)
            {
                reviewItems.RequestRootXMLRefresh();
                if (overlappinReviewItemSuggestion != null)
                {
                    this.TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(new List<ITickmark> { overlappinReviewItemSuggestion }, ItemChange.Remove));
                }
                this.TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(new List<ITickmark> { reviewItem }, ItemChange.Create));
                GroupedTickmarkStorage.RecalculatePage(target.PageNumber, ReviewItems.Where((ReviewItem item) => item.PageNumber == target.PageNumber));
            }
            return reviewItem;
        }

        public ReviewItemSuggestion CreateReviewItemSuggestion(IDocument document, IndexedLocation indexedLocation, decimal amount, ReviewType reviewType, ReviewStatus status, ReviewOrientation orientation = ReviewOrientation.None, IEnumerable<ReviewContextItem> contextItems = null)
        {
            ReviewSnip reviewSnip = (ReviewSnip)indexedLocation?.ConvertToSnip(typeof(ReviewSnip));
            reviewSnip.Angle = indexedLocation.Angle;
            return CreateReviewItemSuggestion(document, reviewSnip, amount, reviewType, status, orientation, contextItems);
        }

        public ReviewItemSuggestion CreateReviewItemSuggestion(IDocument document, ReviewSnip target, decimal amount, ReviewType reviewType, ReviewStatus status, ReviewOrientation orientation = ReviewOrientation.None, IEnumerable<ReviewContextItem> contextItems = null)
        {
            target.ReviewType = reviewType;
            // The suggestion is built with reviewItems as its group argument, as review items are,
            // and is then added to the suggestion group.
            ReviewItemSuggestion reviewItemSuggestion = new ReviewItemSuggestion(reviewType, amount, target, status, reviewItems, document, null, orientation);
            // The index counts only active review items, so two internal-consistency suggestions
            // created in a row with no such items both get index 1.
            if (reviewItemSuggestion.Type == ReviewType.InternalConsistency)
            {
                reviewItemSuggestion.Index = CalculateNewICNumber();
            }
            if (contextItems != null)
            {
                reviewItemSuggestion.AddContextItems(contextItems);
            }
            reviewItemSuggestions.Add(reviewItemSuggestion);
            reviewItemSuggestion.TickmarkChanged += ReviewItem_TickmarkChanged;
            reviewItemSuggestion.RequestRootXMLRefresh();
            // It joins the cache only if no active item of its type already overlaps it on its
            // page and it is not there already. No TickmarksChanged event is raised here.
            if (!IsOverlapReviewItem(reviewItemSuggestion) && !suggestionsWithoutTickmarks.Contains(reviewItemSuggestion))
            {
                suggestionsWithoutTickmarks.Add(reviewItemSuggestion);
            }
            return reviewItemSuggestion;
        }

        public ReviewItem CreateComment(IDocument document, PointF point, int page, ReviewType reviewType)
        {
            // A comment is pinned to a 1 by 1 rectangle at the given point. It has amount 0 and
            // status Comment, and it goes through the full event path of CreateReviewItem.
            ReviewSnip target = (ReviewSnip)Snip.CreateSnipFromRectangle(typeof(ReviewSnip), new RectangleF(point, new SizeF(1f, 1f)), document.Guid, document.FileName, page);
            return CreateReviewItem(document, target, 0m, reviewType, ReviewStatus.Comment);
        }

        public void RemoveReviewItem(ReviewItem item, bool skipEvent = false, bool skipRefresh = false)
        {
            // Anything not in the active items, including removed or non-transferable items, is
            // ignored without events.
            if (!ReviewItems.Contains(item))
            {
                return;
            }
            // The handler is detached before removal so that the item's later edits no longer
            // reach this storage's listeners.
            item.TickmarkChanged -= ReviewItem_TickmarkChanged;
            reviewItems.Remove(item);
            item.RemoveAllContextItems();
            if (item.Type == ReviewType.InternalConsistency)
            {
                // Removing an internal-consistency item also deletes the context items on other
                // such items that point at its target.
                RemoveManualReferences(item);
            }
            if (!skipRefresh)
            {
                reviewItems.RequestRootXMLRefresh();
            }
            // With skipEvent the page is not recalculated and no overlapping suggestion goes back
            // into the cache.
            if (skipEvent)
            {
                return;
            }
            this.TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(new List<ITickmark> { item }, ItemChange.Remove));
            GroupedTickmarkStorage.RecalculatePage(item.PageNumber, ReviewItems.Where((ReviewItem i) => item.PageNumber == i.PageNumber));
            // The first suggestion of the same type over the removed item's target becomes visible
            // again. An accepted, filtered mathematical-accuracy suggestion keeps the filter text
            // with the current FilterValue, and any other suggestion gets its default comment.
            ReviewItemSuggestion reviewItemSuggestion = reviewItemSuggestions.FirstOrDefault((ReviewItemSuggestion s) => s.Type == item.Type && s.Target.OverlapsSnip(item.Target));
            if (reviewItemSuggestion != null)
            {
                if (reviewItemSuggestion.Status == ReviewStatus.Accepted && reviewItemSuggestion.HasBeenFiltered && reviewItemSuggestion.Type == ReviewType.MathematicalAccuracy)
                {
                    reviewItemSuggestion.Comment = string.Format(PRIBEVIOResources.Message_FilterData, FilterValue);
                }
                else
                {
                    reviewItemSuggestion.Comment = reviewItemSuggestion.GetDefaultComment();
                }
                suggestionsWithoutTickmarks.Add(reviewItemSuggestion);
                this.TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(new List<ITickmark> { reviewItemSuggestion }, ItemChange.Create));
            }
        }

        public void RemoveTickmarks(List<ITickmark> tickmarksToRemove)
        {
            // Context items and grouped tickmarks resolve to their review items, and each is
            // removed with full events and refresh.
            List<ReviewItem> reviewItemsFromTickmarks = GetReviewItemsFromTickmarks(tickmarksToRemove);
            foreach (ReviewItem item in reviewItemsFromTickmarks)
            {
                RemoveReviewItem(item);
            }
        }

        public ReviewItem RemoveNonTransferableReviewItem(ReviewItem reviewItem)
        {
            // Returns null when the item is not in the non-transferable group. Otherwise it
            // removes the item, clears its context items and refreshes XML without raising
            // TickmarksChanged.
            if (!NonTransferableReviewItems.Contains(reviewItem))
            {
                return null;
            }
            nonTransferableReviewItems.Remove(reviewItem);
            reviewItem.RemoveAllContextItems();
            nonTransferableReviewItems.RequestRootXMLRefresh();
            return reviewItem;
        }

        public ReviewItem CopyNonTransferableReviewItem(ReviewItem item, IDocument document, IDocument contextDocument)
        {
            // The copy is built into the non-transferable group and flagged NotTransferred. It
            // gets no TickmarkChanged handler and raises no storage event. The return value is
            // what the group's Add gives back.
            ReviewItem reviewItem = new ReviewItem(item, document, contextDocument, nonTransferableReviewItems, ReviewOrientation.None);
            reviewItem.NotTransferred = true;
            return nonTransferableReviewItems.Add(reviewItem);
        }

        public ReviewItem FindReviewItem(ReviewType reviewType, IndexedLocation indexedLocation, decimal amount, bool findFromContextItem = false)
        {
            if (indexedLocation == null)
            {
                return null;
            }
            // The search runs in order: active items by their own target, then optionally active
            // items by one of their context items, then suggestions by their own target.
            // ReviewType.All matches any type, and the amount has to match exactly.
            ReviewItem reviewItem = ReviewItems.FirstOrDefault((ReviewItem item) => (item.Type == reviewType || reviewType == ReviewType.All) && item.Amount == amount && item.Target.PageNumber == indexedLocation.PageNumber && item.Target.OverlapsIndexedLocation(indexedLocation, 0.8999999761581421));
            if (reviewItem == null && findFromContextItem)
            {
                reviewItem = ReviewItems.FirstOrDefault((ReviewItem item) => (item.Type == reviewType || reviewType == ReviewType.All) && item.ContextItems.Any((ReviewContextItem contextItem) => contextItem.Amount == amount && contextItem.Target.PageNumber == indexedLocation.PageNumber && contextItem.Target.OverlapsIndexedLocation(indexedLocation, 0.8999999761581421)));
            }
            if (reviewItem == null)
            {
                reviewItem = reviewItemSuggestions.FirstOrDefault((ReviewItemSuggestion suggestion) => (suggestion.Type == reviewType || reviewType == ReviewType.All) && suggestion.Amount == amount && suggestion.Target.PageNumber == indexedLocation.PageNumber && suggestion.Target.OverlapsIndexedLocation(indexedLocation, 0.8999999761581421));
            }
            return reviewItem;
        }

        public (ReviewContextItem contextItem, ReviewItem reviewItem) FindContextItem(ReviewType reviewType, IndexedLocation indexedLocation, decimal amount)
        {
            foreach (ReviewItem item in ReviewItems)
            {
                if (item.Type != reviewType || item.ContextItems == null)
                {
                    continue;
                }
                // Unlike FindReviewItem, the type must match exactly and the amount may have
                // either sign: an amount of 150 matches a context item of 150 or of -150.
                ReviewContextItem reviewContextItem = item.ContextItems.FirstOrDefault((ReviewContextItem context) => (context.Amount == amount || context.Amount == 0m - amount) && context.Target.PageNumber == indexedLocation.PageNumber && context.Target.OverlapsIndexedLocation(indexedLocation, 0.8999999761581421));
                if (reviewContextItem != null)
                {
                    return (contextItem: reviewContextItem, reviewItem: item);
                }
            }
            // Suggestions are searched only when no active item holds a match. A matching
            // suggestion comes back as the tuple's reviewItem.
            foreach (ReviewItemSuggestion reviewItemSuggestion in reviewItemSuggestions.Where((ReviewItemSuggestion it) => it.Type == reviewType))
            {
                if (reviewItemSuggestion.ContextItems == null)
                {
                    continue;
                }
                ReviewContextItem reviewContextItem2 = reviewItemSuggestion.ContextItems.FirstOrDefault((ReviewContextItem context) => (context.Amount == amount || context.Amount == 0m - amount) && context.Target.PageNumber == indexedLocation.PageNumber && context.Target.OverlapsIndexedLocation(indexedLocation, 0.8999999761581421));
                if (reviewContextItem2 != null)
                {
                    return (contextItem: reviewContextItem2, reviewItem: reviewItemSuggestion);
                }
            }
            // Both parts are null when nothing matches.
            return default((ReviewContextItem, ReviewItem));
        }

        public void UpdateTickmarks(List<ITickmark> tickmarksToUpdate, Func<ITickmark, string[]> updator, bool recalculatePageRequired, IDocument document = null)
        {
            // Suggestions, items, context items and grouped tickmarks are all resolved to review
            // items first, so one call can update any mix of tickmarks.
            List<ReviewItem> reviewItemsFromTickmarks = GetReviewItemsFromTickmarks(tickmarksToUpdate);
            HashSet<string> changedProperties = new HashSet<string>();
            foreach (ReviewItem item in reviewItemsFromTickmarks)
            {
                // Per-item events are switched off, and the property names each update reports are
                // merged into one set. For example, item A reporting Status and item B reporting
                // Comment give a single event carrying both items and both names.
                string[] updatedProperties = item.Update(updator, fireEventAfterUpdating: false);
                if (updatedProperties != null)
                {
                    foreach (string property in updatedProperties)
                    {
                        changedProperties.Add(property);
                    }
                }
                // The metric is logged only when an item that came from a suggestion has its
                // Status changed.
                if (item.OriginalSuggestion && updatedProperties != null && updatedProperties.Contains("Status"))
                {
                    metricLogger?.LogAutoTickmarkChangedMetric(item);
                }
                if (item.Type == ReviewType.InternalConsistency)
                {
                    // Updating an internal-consistency item also applies any cached
                    // internal-consistency suggestions that overlap its context items. Each of
                    // those raises its own events through ApplySuggestion.
                    ApplyContextItemsAsSuggestion(item, document);
                }
            }
            if (recalculatePageRequired)
            {
                // The page list is not deduplicated, so a page holding several of the updated
                // items is recalculated once for each of them.
                foreach (int pageNumber in reviewItemsFromTickmarks.Select((ReviewItem ri) => ri.PageNumber).ToList())
                {
                    GroupedTickmarkStorage.RecalculatePage(pageNumber, ReviewItems.Where((ReviewItem i) => i.PageNumber == pageNumber));
                }
            }
            // Every resolved item is listed in the Update event, including items for which the
            // updator returned null.
            this.TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(reviewItemsFromTickmarks.Cast<ITickmark>().ToList(), ItemChange.Update, changedProperties.ToArray()));
        }

        public IEnumerable<ReviewContextItem> GetAllContextItems(ReviewType reviewType = ReviewType.None)
        {
            // ReviewType.None, which is 0, means context items of every type are returned. The
            // flattening is deferred until enumeration.
            if (reviewType != 0)
            {
                return from item in ReviewItems
                       where item.Type == reviewType
                       select item.ContextItems into items
                       from i in items
                       select i;
            }
            return from item in ReviewItems
                   select item.ContextItems into items
                   from i in items
                   select i;
        }

        public void UnsubscribeFromEvents()
        {
            // Detaches this storage from the grouped storage and from the active items and
            // suggestions. After this, their changes no longer reach TickmarksChanged.
            GroupedTickmarkStorage.TickmarksChanged -= GroupedTickmarkStorage_TickmarksChanged;
            foreach (ReviewItem reviewItem in reviewItems)
            {
                reviewItem.TickmarkChanged -= ReviewItem_TickmarkChanged;
            }
            foreach (ReviewItemSuggestion reviewItemSuggestion in reviewItemSuggestions)
            {
                reviewItemSuggestion.TickmarkChanged -= ReviewItem_TickmarkChanged;
            }
        }

        public void RemoveSuggestion(ReviewItemSuggestion suggestion)
        {
            if (reviewItemSuggestions.Contains(suggestion))
            {
                // The suggestion moves to the removed group, leaves the cache and is announced as
                // removed. A suggestion not in the active group is ignored.
                reviewItemSuggestions.Move(suggestion, removedReviewItemSuggestions);
                suggestionsWithoutTickmarks.Remove(suggestion);
                this.TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(new List<ITickmark> { suggestion }, ItemChange.Remove));
            }
        }

        private List<ReviewItem> GetReviewItemsFromTickmarks(IEnumerable<ITickmark> tickmarks)
        {
            List<ReviewItem> reviewItemsFromTickmarks = new List<ReviewItem>();
            foreach (ITickmark tickmark in tickmarks)
            {
                // Suggestions are checked before plain review items because a suggestion is also a
                // ReviewItem. Either way it is added as itself.
                if (tickmark is ReviewItemSuggestion reviewItemSuggestion)
                {
                    reviewItemsFromTickmarks.Add(reviewItemSuggestion);
                    continue;
                }
                if (tickmark is ReviewItem reviewItem)
                {
                    reviewItemsFromTickmarks.Add(reviewItem);
                    continue;
                }
                // A context item maps to the ReviewItem two Parent levels above it. A context item
                // without one is dropped.
                if (tickmark is ReviewContextItem reviewContextItem && reviewContextItem.Parent?.Parent is ReviewItem item)
                {
                    reviewItemsFromTickmarks.Add(item);
                    continue;
                }
                if (tickmark is GroupedTickmark groupedTickmark)
                {
                    // A grouped tickmark adds all its items. The result is not deduplicated, so an
                    // item reached twice appears twice.
                    reviewItemsFromTickmarks.AddRange(groupedTickmark.Items);
                }
            }
            return reviewItemsFromTickmarks;
        }

        private int CalculateNewICNumber()
        {
            // Gaps are never reused: with indexes 1, 2 and 5 the next one is 6, and with no
            // internal-consistency items it is 1.
            IEnumerable<ReviewItem> source = ReviewItems.Where((ReviewItem item) => item.Type == ReviewType.InternalConsistency);
            if (!source.Any())
            {
                return 1;
            }
            return source.Max((ReviewItem item) => item.Index) + 1;
        }

        private void ReviewItem_TickmarkChanged(object sender, TickmarkChangedArgs args)
        {
            try
            {
                // Every item change is forwarded first. Regrouping and metric logging come after
                // it.
                this.TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(new List<ITickmark> { args.Tickmark }, args.Change, args.Properties));
                // Regrouping is needed for grouped types on create, remove or a Status update. On
                // an update with null Properties the Contains call throws, and the catch below
                // logs it.
                bool regroupRequired = GroupedReviewTypes.Contains(args.Tickmark.Type) && (args.Change == ItemChange.Remove || args.Change == ItemChange.Create || args.Properties.Contains("Status"));
                // Tickmarks that are not review items, such as context items, are only forwarded.
                if (!(args.Tickmark is ReviewItem changedReviewItem))
                {
                    return;
                }
                if (regroupRequired)
                {
                    GroupedTickmarkStorage.RecalculatePage(changedReviewItem.PageNumber, ReviewItems.Where((ReviewItem i) => changedReviewItem.PageNumber == i.PageNumber));
                }
                if (changedReviewItem.OriginalSuggestion && args.Change == ItemChange.Update && args.Properties.Contains("Status"))
                {
                    metricLogger?.LogAutoTickmarkChangedMetric(changedReviewItem);
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged, not rethrown, so an error in a listener or in regrouping
                // never reaches the item that raised the change.
                CoreGlobals.Logger?.Error("ReviewItem_TickmarkChanged", exception);
            }
        }

        private void GroupedTickmarkStorage_TickmarksChanged(object sender, TickmarksChangedArgs args)
        {
            try
            {
                // The grouped storage's args go out unchanged, with this storage as the sender.
                this.TickmarksChanged?.Invoke(this, args);
            }
            catch (Exception exception)
            {
                CoreGlobals.Logger?.Error("GroupedTickmarkStorage_TickmarksChanged", exception);
            }
        }

        private bool IsOverlapReviewItem(ReviewItemSuggestion reviewItemSuggestion)
        {
            // Overlap counts only between the same type on the same page, and only against active
            // review items, not removed or non-transferable ones.
            return reviewItems.Any((ReviewItem ri) => ri.Type == reviewItemSuggestion.Type && ri.PageNumber == reviewItemSuggestion.PageNumber && ri.Target.OverlapsSnip(reviewItemSuggestion.Target));
        }

        private ReviewItemSuggestion GetOverlappinReviewItemSuggestion(ReviewItem reviewItem)
        {
            // Looks only in the cache, so suggestions already matched to an item are never
            // returned. The first match wins.
            return suggestionsWithoutTickmarks.FirstOrDefault((ReviewItemSuggestion ris) => ris.Type == reviewItem.Type && ris.PageNumber == reviewItem.PageNumber && ris.Target.OverlapsSnip(reviewItem.Target));
        }

        private void RefreshSuggestionsWithoutTickmarks()
        {
            // A suggestion counts as unmatched only if no review item of the same type overlaps
            // it on its page, using the same overlap check as elsewhere.
            suggestionsWithoutTickmarks = reviewItemSuggestions.Where((ReviewItemSuggestion suggestion) => !IsOverlapReviewItem(suggestion)).ToList();
        }

        private ReviewItem CreateReviewItemFromSuggestion(ReviewItemSuggestion suggestion, IDocument document)
        {
            // A filtered mathematical-accuracy suggestion gets its comment rewritten with the
            // current threshold before the item copies it.
            if (suggestion.HasBeenFiltered && suggestion.Type == ReviewType.MathematicalAccuracy)
            {
                suggestion.Comment = string.Format(PRIBEVIOResources.Message_FilterData, FilterValue);
            }
            ReviewItem reviewItem = new ReviewItem(suggestion, document, document, reviewItems, ReviewOrientation.None);
            // Filtered suggestions of any type pass their comment to the item. All others give it
            // the default comment.
            reviewItem.Comment = (suggestion.HasBeenFiltered ? suggestion.Comment : suggestion.GetDefaultComment());
            if (reviewItem.Type == ReviewType.InternalConsistency)
            {
                reviewItem.Index = CalculateNewICNumber();
            }
            // The caller must add the returned item to reviewItems, because this method only
            // builds and subscribes it.
            if (suggestionsWithoutTickmarks.Contains(suggestion))
            {
                suggestionsWithoutTickmarks.Remove(suggestion);
            }
            reviewItem.TickmarkChanged += ReviewItem_TickmarkChanged;
            return reviewItem;
        }

        private void ApplyContextItemsAsSuggestion(ReviewItem reviewItem, IDocument document = null)
        {
            // The query is deferred, so each lookup below sees the cache as it stands. A
            // suggestion applied for one context item has left the cache and cannot be picked
            // again for the next one.
            IEnumerable<ReviewItemSuggestion> source = suggestionsWithoutTickmarks.Where((ReviewItemSuggestion s) => s.Type == ReviewType.InternalConsistency);
            foreach (ReviewContextItem contextItem in reviewItem.ContextItems)
            {
                ReviewItemSuggestion reviewItemSuggestion = source.FirstOrDefault((ReviewItemSuggestion ri) => ri.Target.OverlapsSnip(contextItem.Target));
                if (reviewItemSuggestion != null)
                {
                    ApplySuggestion(reviewItemSuggestion, document);
                }
            }
        }

        private void RemoveManualReferences(ReviewItem reviewItem)
        {
            using IEnumerator<ReviewItem> enumerator = ReviewItems.Where((ReviewItem r) => r.Type == ReviewType.InternalConsistency).GetEnumerator();
            while (enumerator.MoveNext())
            {
                ReviewItem current = enumerator.Current;
                ReviewContextItem reviewContextItem = current.ContextItems.FirstOrDefault((ReviewContextItem c) => c.Target.OverlapsSnip(reviewItem.Target));
                if (reviewContextItem != null)
                {
                    current.RemoveContextItem(reviewContextItem);
                }
            }
        }
    }
}
