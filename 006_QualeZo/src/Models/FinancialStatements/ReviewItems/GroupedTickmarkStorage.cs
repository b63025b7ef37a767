/*
 * Clusters review items of grouped types into GroupedTickmark objects for each page, and passes
 * each tickmark's change on as a TickmarksChanged event. RecalculateAllGroups throws away every
 * page's groups and rebuilds each page through RecalculatePage. RecalculatePage unsubscribes the
 * page's old tickmarks first, then splits the items by type and status and merges neighbours into
 * clusters. Neighbours are judged on rectangles transformed by the current-year document's page
 * rotation, so the owning version needs a current-year document before any recalculation.
 */
using QualeZo.Models.Documents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QualeZo.Models.FinancialStatements.ReviewItems
{
    public class GroupedTickmarkStorage : IGroupedTickmarkStorage
    {
        private readonly PRIBEVIOVersion version;
        public event GroupTickmarksChangedHandler TickmarksChanged;
        /// <summary>
        /// Keyed by page number; GroupedTickmarks flattens the lists of all pages into one
        /// sequence.
        /// </summary>
        private Dictionary<int, List<GroupedTickmark>> groupedTickmarksByPage = new Dictionary<int, List<GroupedTickmark>>();
        public IEnumerable<GroupedTickmark> GroupedTickmarks => groupedTickmarksByPage.Values.SelectMany(g => g);

        public GroupedTickmarkStorage(PRIBEVIOVersion version)
        {
            this.version = version;
        }

        public void RecalculateAllGroups(IEnumerable<ReviewItem> reviewItems)
        {
            // Because the dictionary is replaced, a page that no longer has any items loses its
            // groups.
            groupedTickmarksByPage = new Dictionary<int, List<GroupedTickmark>>();
            var itemsByPage = reviewItems.GroupBy(item => item.PageNumber);
            foreach (var pageToItems in itemsByPage)
            {
                this.RecalculatePage(pageToItems.Key, pageToItems);
            }
        }

        public void RecalculatePage(int pageNumber, IEnumerable<ReviewItem> reviewItemsForPage)
        {
            if (groupedTickmarksByPage.ContainsKey(pageNumber))
            {
                // remove event subscriptions
                foreach (var tickmark in groupedTickmarksByPage[pageNumber])
                {
                    tickmark.TickmarkChanged -= GroupedTickmark_TickmarkChanged;
                }
            }
            // The page's list is replaced even when no item has a grouped type, which leaves an
            // empty list for that page.
            groupedTickmarksByPage[pageNumber] = new List<GroupedTickmark>();

            // note: we alias item.Status instead of just "Status" to avoid possible namespace conflict
            var groups = reviewItemsForPage.Where(i => ReviewItemStorage.GroupedReviewTypes.Contains(i.Type))
                                           .GroupBy(i => new { Type = i.Type, Status = i.Status });
            foreach (var grp in groups)
            {
                // Put items into "newgroups" that are next to other items in the same new group
                var unusedItems = grp.ToList();
                var newGroups = new List<List<ReviewItem>>();
                while (unusedItems.Count > 0)
                {
                    var newGroup = new List<ReviewItem>();
                    var foundNewItems = true;
                    while (unusedItems.Count > 0 && foundNewItems == true)
                    {
                        foundNewItems = false;
                        if (newGroup.Count == 0)
                        {
                            newGroup.Add(unusedItems[0]);
                            unusedItems.RemoveAt(0);
                            foundNewItems = true;
                        }
                        else
                        {
                            // ToList takes the matches before any are removed, so unusedItems is
                            // never changed while it is being enumerated.
                            var newItems = unusedItems.Where(unusedItem => newGroup.Any(newGroupItem => ReviewItemsNextToEachOther(newGroupItem, unusedItem))).ToList();
                            foreach (var newItem in newItems)
                            {
                                newGroup.Add(newItem);
                                unusedItems.Remove(newItem);
                                foundNewItems = true;
                            }
                        }
                    }

                    newGroups.Add(newGroup);
                }

                foreach (var newGrp in newGroups)
                {
                    // Each cluster becomes one tickmark, and this storage subscribes to its
                    // changes.
                    var groupedTickmark = new GroupedTickmark(newGrp.ToList());
                    groupedTickmark.TickmarkChanged += GroupedTickmark_TickmarkChanged;

                    // add new groups on top of the old dictionary level
                    groupedTickmarksByPage[pageNumber].Add(groupedTickmark);
                }
            }
        }

        /// <summary>
        /// The single tickmark is wrapped in a list. Exceptions thrown by subscribers are logged
        /// and swallowed here, so they do not reach the tickmark that raised the event.
        /// </summary>
        private void GroupedTickmark_TickmarkChanged(object sender, TickmarkChangedArgs args)
        {
            try
            {
                TickmarksChanged?.Invoke(this, new TickmarksChangedArgs(new List<ITickmark> { args.Tickmark }, args.Change, args.Properties));
            }
            catch(Exception e)
            {
                CoreGlobals.Logger?.Error(nameof(GroupedTickmark_TickmarkChanged), e);
            }
        }


        /// <summary>
        /// Both rectangles go through the rotation of a's page. If there is no rotation function,
        /// nothing counts as adjacent, so every item forms its own group. Example: A.Bottom is 100
        /// and B.Top is 105 (difference 5); A.Left is 50 and B.Left is 58 (difference 8); both are
        /// under 10, so the items are adjacent. A difference of exactly 10 fails the strict test.
        /// </summary>
        private bool ReviewItemsNextToEachOther(ReviewItem a, ReviewItem b)
        {
            var threshold = 10; // e.g. within this many pixels vertically & horizontally
            var pageRotationA = version.CurrentYearDocument.GetPageRotation(a.Target.PageNumber).RotationFunction;
            if (pageRotationA == null)
            {
                return false;
            }
            var transormatedRectangleA = pageRotationA.Invoke(a.Target.ToRectangleF());
            var transormatedRectangleB = pageRotationA.Invoke(b.Target.ToRectangleF());

            bool bOnSameLine = Math.Abs(transormatedRectangleA.Bottom - transormatedRectangleB.Top) < threshold ||
                Math.Abs(transormatedRectangleB.Bottom - transormatedRectangleA.Top) < threshold;

            bool bOnSameColumn = Math.Abs(transormatedRectangleA.Right - transormatedRectangleB.Right) < threshold ||
                Math.Abs(transormatedRectangleA.Left - transormatedRectangleB.Left) < threshold;

            return bOnSameLine && bOnSameColumn;
        }
    }
}
