/*
 * Manages tickmarks on a statement page. Each review item's tickmark is drawn either alone or as
 * part of a grouped tickmark built by a TickmarkGrouper, and review items belong to a group when
 * their TargetLocation overlaps the group's Target box. Adding, removing or updating a review item
 * only raises a dirty flag, and the render methods or RecalculateTickmarks then rebuild
 * groupedTickmarks and singleTickmarks from StatementTickmarksToReviewItems. Selection is held in
 * each tickmark's IsSelected flag and is read back through filtered views. DragItems moves the
 * selected tickmarks during interactive rendering, and CommitDragging writes their boxes into each
 * review item's TickmarkLocation, which RecalculateTickmarks later reads back into tickmark
 * positions.
 */
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using QualeZo.Utils;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Views.Controls;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ObreLix.Models.Drawing.Pages.PY
{
    /// <summary>
    /// Page variant that adds grouped tickmarks on top of the base statement page. Most hit-test,
    /// selection and rendering overrides try the base behaviour or the single tickmarks first and
    /// fall back to the grouped ones.
    /// </summary>
    public class PyStatementPage : StatementPage, IPyStatementPage
    {
        /// <summary>
        /// Passed to RectangleFUtils.RectanglesOverlap everywhere this page decides whether a
        /// review item target belongs to a grouped tickmark or whether a suggestion highlight sits
        /// under a tickmark. Changing it changes group membership and which highlights are hidden.
        /// </summary>
        private const float OVERLAPPING_PERCENTAGE_THRESHOLD = 0.9f;

        /// <summary>
        /// Built once from the page's drawable items factory. It produces the grouped tickmarks
        /// and, through its out list, the review items that still need a tickmark of their own.
        /// </summary>
        private readonly TickmarkGrouper tickmarkGrouper;
        /// <summary>
        /// Both lists are replaced wholesale on every rebuild, so references to their elements go
        /// stale after a recalculation.
        /// </summary>
        private List<StatementGroupedTickmark> groupedTickmarks;
        /// <summary>
        /// Elements are the key objects of StatementTickmarksToReviewItems itself, chosen by
        /// GetSingleTickmarks.
        /// </summary>
        private List<StatementTickmark> singleTickmarks;

        /// <summary>
        /// Re-filtered on each enumeration, so toggling IsSelected while iterating does not modify
        /// the list being enumerated. The result always reflects the current flags.
        /// </summary>
        private IEnumerable<StatementGroupedTickmark> selectedGroupedTickmarks => groupedTickmarks.Where(gt => gt.IsSelected);

        private IEnumerable<StatementTickmark> selectedSingleTickmarks => singleTickmarks.Where(st => st.IsSelected);

        /// <summary>
        /// Starts true so the first render builds the tickmark lists. Render methods clear it after
        /// rebuilding.
        /// </summary>
        private bool recalculateTickmarks = true;

        public PyStatementPage(IDrawableItemsFactory _drawableItemsFactory, int _pageNumber) : base(_drawableItemsFactory, _pageNumber)
        {
            groupedTickmarks = new List<StatementGroupedTickmark>();
            singleTickmarks = new List<StatementTickmark>();
            tickmarkGrouper = new TickmarkGrouper(_drawableItemsFactory);
        }

        public override void AddReviewItem(ReviewItem reviewItem)
        {
            // The base call registers the item first, and the flag defers regrouping to the next
            // render.
            base.AddReviewItem(reviewItem);
            recalculateTickmarks = true;
        }

        public override void RemoveReviewItem(ReviewItem reviewItem)
        {
            // Deselects the tickmark while the review item is still mapped, so the lookup can
            // still find it before the base removal drops the mapping.
            GetTickmarkForReviewItem(reviewItem).IsSelected = false;
            base.RemoveReviewItem(reviewItem);
            recalculateTickmarks = true;
        }

        public override void UpdateReviewItem(ReviewItem reviewItem)
        {
            base.UpdateReviewItem(reviewItem);
            // Runs after the base update so it sees the item's new status.
            TryClearDefaultComment(reviewItem);
            recalculateTickmarks = true;
        }

        ///<summary>
        ///If the review item has been marked as difference, the comment will be cleared afterwards if the comment is the generated default comment.
        ///</summary>
        private void TryClearDefaultComment(ReviewItem reviewItem)
        {
            // Only a comment equal to the generated default is cleared. A comment the user edited
            // is kept even when the status is Difference.
            if (reviewItem.Status == ReviewStatus.Difference)
            {
                if (reviewItem.Comment == reviewItem.GetDefaultComment(true))
                {
                    reviewItem.Comment = string.Empty;
                }
            }
        }

        public override ReviewItem GetReviewItem(StatementPoint statementPoint)
        {
            // The base lookup takes priority, so a grouped tickmark is only consulted when nothing
            // in the base page matched the point.
            ReviewItem reviewItem = base.GetReviewItem(statementPoint);
            if (reviewItem != null)
            {
                return reviewItem;
            }

            foreach (StatementGroupedTickmark groupedTickmark in groupedTickmarks)
            {
                if (groupedTickmark.Position != null)
                {
                    if (groupedTickmark.Position.LocationBox.Contains(statementPoint.X, statementPoint.Y))
                    {
                        // A hit on the group's Position box returns the first overlapping review
                        // item in dictionary enumeration order, not the one nearest the point.
                        return GetReviewItems(groupedTickmark)?.First();
                    }
                }
            }

            return null;
        }

        public override ReviewItem GetReviewItemByTarget(StatementPoint statementPoint)
        {
            // Checks the base point lookup first, then single tickmark targets, then grouped
            // tickmark targets.
            ReviewItem                   reviewItem                   = base.GetReviewItem(statementPoint);
            if (reviewItem != null)
            {
                return reviewItem;
            }

            foreach (StatementTickmark singleTickmark in singleTickmarks)
            {
                if (singleTickmark.Position != null)
                {
                    RectangleF targetBox   = singleTickmark.Target.LocationBox;
                    if (targetBox.Contains(statementPoint.X, statementPoint.Y))
                    {
                        // A hit on a single tickmark's Target box is resolved by the base target
                        // lookup rather than by this loop's tickmark.
                        return base.GetReviewItemByTarget(statementPoint);
                    }
                }
            }

            foreach (StatementGroupedTickmark groupedTickmark in groupedTickmarks)
            {
                if (groupedTickmark.Position != null)
                {
                    RectangleF targetBox = groupedTickmark.Target.LocationBox;
                    if (targetBox.Contains(statementPoint.X, statementPoint.Y))
                    {
                        // Within a group, the review item whose own TargetLocation contains the
                        // point is chosen. If the point falls in the group box but in no member's
                        // target, the result is null.
                        return GetReviewItems(groupedTickmark)?.FirstOrDefault(ri => ri.TargetLocation.Contains(statementPoint.X, statementPoint.Y));
                    }
                }
            }

            return null;
        }

        public override bool SelectItemByCtrl(ReviewItem item)
        {
            bool hasSelectedItems = false;
            // Ctrl-selection only reacts when the item is mapped to a tickmark. Otherwise the
            // method returns false and changes nothing.
            if (StatementTickmarksToReviewItems.ContainsValue(item))
            {
                bool hasSelectedTickmarks      = ToggleSingleTickmarkUnderCursorIsSelected();
                // Both toggles run, so a cursor over a single tickmark and a grouped tickmark at
                // once flips both. The result reports whether anything is selected afterwards, not
                // whether this click selected something.
                ToggleGroupedTickmarkUnderCursorIsSelected();

                if (hasSelectedTickmarks)
                {
                    hasSelectedItems = true;
                }

                if (selectedGroupedTickmarks.Any())
                {
                    hasSelectedItems = true;
                }
            }

            return hasSelectedItems;
        }

        public override bool TrySelectDraggableItemUnderCursor()
        {
            // If the cursor is over a tickmark that is already selected, the whole current
            // selection is kept, so a multi-selection can be dragged together.
            foreach(StatementTickmark singleTickmark in selectedSingleTickmarks)
            {
                if(CoordinatesHovered(singleTickmark.LocationBox))
                {
                    return true;
                }
            }

            foreach(StatementGroupedTickmark groupedTickmark in selectedGroupedTickmarks)
            {
                if(CoordinatesHovered(groupedTickmark.Position.LocationBox))
                {
                    return true;
                }
            }

            // Otherwise the selection is replaced by the tickmark under the cursor, and a single
            // tickmark wins over a grouped one.
            ClearSelectedTickmarks();

            if (ToggleSingleTickmarkUnderCursorIsSelected())
            {
                return true;
            }

            if (ToggleGroupedTickmarkUnderCursorIsSelected())
            {
                return true;
            }

            return false;
        }

        public override RectangleF GetSelectedTickmarksBoundingBox()
        {
            // With nothing selected the result is RectangleF.Empty, which also keeps Min and Max
            // away from an empty list.
            if (!selectedSingleTickmarks.Any() && !selectedGroupedTickmarks.Any())
            {
                return RectangleF.Empty;
            }

            List<RectangleF> tickmarksSelectedLocations = selectedSingleTickmarks
                .Select(t => t.LocationBox)
                .Concat(selectedGroupedTickmarks.Select(t => t.Position.LocationBox))
                .ToList();

            // Union of all selected boxes. For example, boxes (10,20,30,5) and (50,10,20,40) give
            // xMin 10, yMin 10, xMax 70 and yMax 50, so the result is (10,10,60,40).
            float xMin = tickmarksSelectedLocations.Min(t => t.Left);
            float yMin = tickmarksSelectedLocations.Min(t => t.Top);
            float xMax = tickmarksSelectedLocations.Max(t => t.Right);
            float yMax = tickmarksSelectedLocations.Max(t => t.Bottom);

            float width  = xMax - xMin;
            float height = yMax - yMin;

            return new RectangleF(xMin, yMin, width, height);
        }

        private bool ToggleSingleTickmarkUnderCursorIsSelected()
        {
            foreach (StatementTickmark singleTickmark in singleTickmarks)
            {
                // Hits on either the tickmark box or its target count. Only the first match is
                // toggled because of the break.
                if (CoordinatesHovered(singleTickmark.LocationBox) || CoordinatesHovered(singleTickmark.Target.LocationBox))
                {
                    singleTickmark.IsSelected = !singleTickmark.IsSelected;
                    break;
                }
            }

            // Reports whether any single tickmark is selected after the toggle, including ones
            // selected earlier.
            return selectedSingleTickmarks.Any();
        }

        public IEnumerable<ReviewItem> GetReviewItemsFromGroupedTickmark(StatementPoint statementPoint)
        {
            foreach (StatementGroupedTickmark groupedTickmark in groupedTickmarks)
            {
                // The first group whose Position or Target box contains the point wins. No match
                // yields an empty sequence rather than null.
                if (groupedTickmark.Position.LocationBox.Contains(statementPoint.X, statementPoint.Y) || groupedTickmark.Target.LocationBox.Contains(statementPoint.X, statementPoint.Y))
                {
                    return GetReviewItems(groupedTickmark);
                }
            }

            return Enumerable.Empty<ReviewItem>();
        }

        public override List<ReviewItem> GetSelectedTickmarksToReviewItem()
        {
            List<ReviewItem> selectedReviewItems = new List<ReviewItem>();

            foreach (StatementGroupedTickmark selectedGroupedTickmark in selectedGroupedTickmarks)
            {
                foreach (ReviewItem reviewItem in StatementTickmarksToReviewItems.Values)
                {
                    // Group members are found by target overlap, and the Contains check keeps an
                    // item that overlaps two selected groups from being listed twice.
                    if (RectangleFUtils.RectanglesOverlap(selectedGroupedTickmark.Target.LocationBox, reviewItem.TargetLocation, OVERLAPPING_PERCENTAGE_THRESHOLD) && !selectedReviewItems.Contains(reviewItem))
                    {
                        selectedReviewItems.Add(reviewItem);
                    }
                }
            }

            foreach (StatementTickmark singleTickmark in selectedSingleTickmarks)
            {
                // Matches the mapping by equal LocationBox rather than by tickmark reference. A
                // miss returns a default pair whose Key and Value are null, which the next check
                // skips.
                var reviewItem = StatementTickmarksToReviewItems.FirstOrDefault(tm => tm.Key.LocationBox == singleTickmark.LocationBox);
                if (reviewItem.Key != null && reviewItem.Value != null )
                {
                    if (!selectedReviewItems.Contains(reviewItem.Value))
                    {
                        selectedReviewItems.Add(reviewItem.Value);
                    }
                }
            }

            return selectedReviewItems;
        }

        public override bool HasSelectedItems()
        {
            return selectedGroupedTickmarks.Any() || selectedSingleTickmarks.Any();
        }

        public override void CommitDragging()
        {
            //Grouped tickmarks commit dragging.
            foreach (StatementGroupedTickmark selectedGroupedTickmark in selectedGroupedTickmarks)
            {
                // Members are ordered top to bottom by target so the stacked boxes follow the
                // order of the targets.
                var orderedReviewItems = GetReviewItems(selectedGroupedTickmark).OrderBy(ri => ri.TargetLocation.Top);
                
                float accumulatedHeight = 0;
                foreach (ReviewItem reviewItem in orderedReviewItems)
                {
                    // The group's Target height is split evenly across members and stacked down
                    // from the dragged Position box. For example, a target 60 high with 3 members
                    // gives boxes 20 high at Position.Top+0, +20 and +40, all with the Position
                    // box's left and width.
                    float height = selectedGroupedTickmark.Target.LocationBox.Height / orderedReviewItems.Count();
                    float width  = selectedGroupedTickmark.Position.LocationBox.Width;
                    float left   = selectedGroupedTickmark.Position.LocationBox.X;
                    float top    = selectedGroupedTickmark.Position.LocationBox.Top + accumulatedHeight;

                    reviewItem.TickmarkLocation = new RectangleF(left, top, width, height);

                    accumulatedHeight += height;
                }
            }

            //Single tickmarks commit dragging.
            foreach (StatementTickmark selectedSingleTickmark in selectedSingleTickmarks)
            {
                // Single tickmarks keep their own moved box. Tickmarks that are not mapped are
                // skipped.
                if (StatementTickmarksToReviewItems.TryGetValue(selectedSingleTickmark, out ReviewItem reviewItem))
                {
                    reviewItem.TickmarkLocation = selectedSingleTickmark.LocationBox;
                }
            }
        }

        /// <summary>
        /// Membership is recomputed from geometry on each call, so it follows the current Target
        /// box and every mapped review item's TargetLocation. The result is never null and may be
        /// empty.
        /// </summary>
        private List<ReviewItem> GetReviewItems(StatementGroupedTickmark groupedTickmark)
        {
            List<ReviewItem> reviewItems = new List<ReviewItem>();

            foreach (ReviewItem reviewItem in StatementTickmarksToReviewItems.Values)
            {
                if (RectangleFUtils.RectanglesOverlap(groupedTickmark.Target.LocationBox, reviewItem.TargetLocation, OVERLAPPING_PERCENTAGE_THRESHOLD))
                {
                    reviewItems.Add(reviewItem);
                }
            }

            return reviewItems;
        }

        protected override void DragItems()
        {
            // Dragging acts as a one-shot request: the pending delta is applied once, then the
            // flag is reset so the next render does not move the tickmarks again.
            if (!Dragging)
            {
                return;
            }

            foreach (StatementTickmark tickmark in selectedSingleTickmarks)
            {
                tickmark.Move(DraggingDeltaX, DraggingDeltaY);
            }

            foreach (StatementGroupedTickmark groupedTickmark in selectedGroupedTickmarks)
            {
                groupedTickmark.Move(DraggingDeltaX, DraggingDeltaY);
            }

            Dragging = false;
        }

        protected override void SelectTickmarks()
        {
            // Rubber-band selection replaces the previous selection rather than adding to it.
            ClearSelectedTickmarks();

            foreach (StatementGroupedTickmark groupedTickmark in groupedTickmarks)
            {
                if (groupedTickmark.Position != null)
                {
                    // Only the Position box is tested, so a group is selected by where its mark is
                    // drawn, not by its targets.
                    if (SelectionBox.IntersectsWith(groupedTickmark.Position.LocationBox))
                    {
                        groupedTickmark.IsSelected = true;
                    }
                }
            }

            foreach (StatementTickmark singleTickmark in singleTickmarks)
            {
                if (SelectionBox.IntersectsWith(singleTickmark.Position.LocationBox))
                {
                    singleTickmark.IsSelected = true;
                }
            }
        }

        protected override List<IDrawableShape> GetSelections()
        {
            // Highlights both the target and the tickmark box of every selected tickmark, and
            // leaves out tickmarks without a Position.
            return selectedGroupedTickmarks.Select(gt => gt.Target)
                                           .Concat(selectedGroupedTickmarks.Where(gt => gt.Position!=null).Select(gt => gt.Position))
                                           .Concat(selectedSingleTickmarks.Select(st => st.Target))
                                           .Concat(selectedSingleTickmarks.Where(st => st.Position != null).Select(st => st.Position))
                                           .ToList<IDrawableShape>();
        }

        public override void ClearSelectedTickmarks()
        {
            foreach (StatementGroupedTickmark selectedGroupedTickmark in selectedGroupedTickmarks)
            {
                selectedGroupedTickmark.IsSelected = false;
            }

            foreach (StatementTickmark selectedSingleTickmark in selectedSingleTickmarks)
            {
                selectedSingleTickmark.IsSelected = false;
            }
        }

        protected override List<IDrawableShape> RenderInteractivePage()
        {
            List<IDrawableShape> interactiveShapes = new List<IDrawableShape>();

            // Suggestion target boxes are given to the grouper alongside the mapped review items
            // and the current group selection.
            List<RectangleF> suggestionBoxStatementLocations = HighlightsToReviewItemsSuggestions.Values.Select(ris => ris.Target.ToRectangleF()).ToList();

            if (recalculateTickmarks)
            {
                // The grouper also returns the review items that need a standalone tickmark, and
                // GetSingleTickmarks turns them into the single list.
                groupedTickmarks = tickmarkGrouper.CreateGroupedTickmarks(StatementTickmarksToReviewItems.Values.ToList(), SelectedReviewItems(), suggestionBoxStatementLocations, out List<ReviewItem> reviewItemsToDraw);
                singleTickmarks  = GetSingleTickmarks(reviewItemsToDraw);

                recalculateTickmarks = false;
            }

            interactiveShapes.AddRange(groupedTickmarks);
            interactiveShapes.AddRange(singleTickmarks);

            // Suggestion highlights that sit on any tickmark target are held back, so a suggestion
            // does not cover an existing tickmark.
            var excludeLocations = singleTickmarks.Select(ci => ci.Target.LocationBox).Concat(groupedTickmarks.Select(t => t.Target.LocationBox)).ToList();
            interactiveShapes.AddRange(GetVisibleSuggestionsHighlights(excludeLocations));

            // Runs after the lists are rebuilt, so the pending drag delta moves the tickmarks that
            // are about to be returned.
            DragItems();

            interactiveShapes.AddRange(RunningCalculation.Keys.ToList());
            interactiveShapes.AddRange(HoverableToDraw());

            if (CenterStatementPoint != null)
            {
                interactiveShapes.Add(CenterStatementPoint);
            }

            interactiveShapes.AddRange(GetSearchResultToDraw());

            return interactiveShapes;
        }

        protected override IEnumerable<IDrawableShape> GetVisibleSuggestionsHighlights(List<RectangleF> excludeLocations)
        {
            foreach(StatementHighlight statementHighlights in HighlightsToReviewItemsSuggestions.Keys)
            {
                // A highlight is hidden if it overlaps a tickmark target above the threshold, lies
                // inside one, or touches any running calculation box. The method yields lazily, so
                // the check runs when the caller enumerates it.
                if (excludeLocations.Any(el => RectangleFUtils.RectanglesOverlap(el, statementHighlights.LocationBox, OVERLAPPING_PERCENTAGE_THRESHOLD)))
                    continue;

                if (excludeLocations.Any(el => el.Contains(statementHighlights.LocationBox)))
                    continue;

                if (RunningCalculation.Any(el => el.Key.LocationBox.IntersectsWith(statementHighlights.LocationBox)))
                    continue;

                yield return statementHighlights;
            }
        }

        protected override List<IDrawableShape> RenderReadonlyPage()
        {
            List<IDrawableShape> interactiveShapes = new List<IDrawableShape>();

            // Read-only rendering uses the same rebuild as interactive rendering but adds no
            // suggestion highlights, drag handling or running calculations.
            List<RectangleF> suggestionBoxStatementLocations = HighlightsToReviewItemsSuggestions.Values.Select(ris => ris.Target.ToRectangleF()).ToList();

            if (recalculateTickmarks)
            {
                groupedTickmarks = tickmarkGrouper.CreateGroupedTickmarks(StatementTickmarksToReviewItems.Values.ToList(), SelectedReviewItems(), suggestionBoxStatementLocations, out List<ReviewItem> reviewItemsToDraw);
                singleTickmarks  = GetSingleTickmarks(reviewItemsToDraw);

                // Single tickmarks are the same key objects across rebuilds and would keep their
                // IsSelected flags, so the selection is cleared here for read-only display.
                ClearSelectedTickmarks();

                recalculateTickmarks = false;
            }

            interactiveShapes.AddRange(groupedTickmarks);
            interactiveShapes.AddRange(singleTickmarks);
            interactiveShapes.AddRange(HoverableToDraw());

            if (CenterStatementPoint != null)
            {
                interactiveShapes.Add(CenterStatementPoint);
            }

            interactiveShapes.AddRange(GetSearchResultToDraw());

            return interactiveShapes;
        }

        protected override List<IDrawableShape> HoverableToDraw()
        {
            List<IDrawableShape> ShapesToDraw = new List<IDrawableShape>();

            foreach (StatementUnderline underline in UnderlinesToIndexedLocations.Keys)
            {
                // A hovered underline is always drawn. When its top-left point lies inside no
                // tickmark target, the method returns right away with just the underline.
                // Otherwise it continues so the tickmark under it is highlighted too.
                if (CoordinatesHovered(underline.Target))
                {
                    ShapesToDraw.Add(underline);
                    // Singles match only on an exactly equal target box, while groups match when
                    // the underline's X,Y falls inside the group's Target box, edges included.
                    if (!singleTickmarks.Any(k => k.Target.LocationBox == underline.Target) && !groupedTickmarks.Any(k => underline.Target.X >= k.Target.LocationBox.X &&
                                                        underline.Target.X <= k.Target.LocationBox.X + k.Target.LocationBox.Width &&
                                                        underline.Target.Y <= k.Target.LocationBox.Y + k.Target.LocationBox.Height &&
                                                        underline.Target.Y >= k.Target.LocationBox.Y))
                        return ShapesToDraw;
                }
            }

            // The first hovered group wins and is checked before single tickmarks. Groups without
            // a Position are ignored.
            foreach (StatementGroupedTickmark groupedTickmark in groupedTickmarks)
            {
                if (groupedTickmark.Position != null)
                {
                    if (CoordinatesHovered(groupedTickmark.Position.LocationBox) || CoordinatesHovered(groupedTickmark.Target.LocationBox))
                    {
                        ShapesToDraw.Add(groupedTickmark.Target);
                        ShapesToDraw.Add(groupedTickmark.Position);
                        return ShapesToDraw;
                    }
                }
            }

            foreach (StatementTickmark singleTickmark in singleTickmarks)
            {
                if (singleTickmark.Position != null)
                {
                    if (CoordinatesHovered(singleTickmark.Position.LocationBox) || CoordinatesHovered(singleTickmark.Target.LocationBox))
                    {
                        ShapesToDraw.Add(singleTickmark.Position);
                        ShapesToDraw.Add(singleTickmark.Target);
                        return ShapesToDraw;
                    }
                }
            }

            return ShapesToDraw;
        }

        protected override void SelectTickmarkByReviewItem(ReviewItem item)
        {
            ClearSelectedTickmarks();
            // A group is chosen when its Target box fully contains the item's TargetLocation.
            // Otherwise a single tickmark with an equal target box is tried, and the base lookup
            // is used last.
            var groupedTickmark = groupedTickmarks.FirstOrDefault(t => t.Target.LocationBox.Contains(item.TargetLocation));
            if (groupedTickmark != null)
            {
                groupedTickmark.IsSelected = true;
                return;
            }
            else
            {
                var singleTickmark = singleTickmarks.FirstOrDefault(t => t.Target.LocationBox == item.Target.ToRectangleF());
                if (singleTickmark != null)
                {
                    singleTickmark.IsSelected = true;
                    return;
                }
            }
            base.SelectTickmarkByReviewItem(item);
        }

        private List<StatementTickmark> GetSingleTickmarks(List<ReviewItem> reviewItemsToDraw)
        {
            List<StatementTickmark> nonGroupedTickmarks = new List<StatementTickmark>();

            foreach (var tickmarkMapping in StatementTickmarksToReviewItems)
            {
                ReviewItem reviewItem = tickmarkMapping.Value;

                // A tickmark stands alone when the grouper left its review item out of every
                // group, or when the item's status is MatchOverride, whatever the grouping.
                if (reviewItemsToDraw.Contains(reviewItem) || reviewItem.Status == ReviewStatus.MatchOverride)
                {
                    nonGroupedTickmarks.Add(tickmarkMapping.Key);
                }
            }

            return nonGroupedTickmarks;
        }

        private bool ToggleGroupedTickmarkUnderCursorIsSelected()
        {
            foreach (StatementGroupedTickmark groupedTickmark in groupedTickmarks)
            {
                if (groupedTickmark.Position != null)
                {
                    if (CoordinatesHovered(groupedTickmark.Position.LocationBox) || CoordinatesHovered(groupedTickmark.Target.LocationBox))
                    {
                        // Unlike the single toggle, the result is true whenever a group was hit,
                        // even if the toggle just deselected it.
                        groupedTickmark.IsSelected = !groupedTickmark.IsSelected;
                        return true;
                    }
                }
            }

            return false;
        }

        public override void RecalculateTickmarks()
        {
            Dictionary <StatementTickmark, ReviewItem> draggedTickmarkToReviewItem = new Dictionary<StatementTickmark, ReviewItem>();

            List<RectangleF> suggestionBoxStatementLocations = HighlightsToReviewItemsSuggestions.Values.Select(ris => ris.Target.ToRectangleF()).ToList();

            foreach (var tm in StatementTickmarksToReviewItems)
            {
                StatementTickmark tickmark = tm.Key;

                if (tickmark.Position != null)
                {
                    // A stored TickmarkLocation is restored into the Position only when it was set
                    // and differs from the target box, so untouched tickmarks keep their computed
                    // position.
                    if (tm.Value.TickmarkLocation != default(RectangleF) && tm.Value.TickmarkLocation != tm.Key.Target.LocationBox)
                    {
                        tickmark.Position.LocationBox = tm.Value.TickmarkLocation;
                    }
                }

                // Copies each mapping into a new dictionary, with the positions updated above,
                // before the page's map is replaced.
                draggedTickmarkToReviewItem.Add(tickmark, tm.Value);
            }

            StatementTickmarksToReviewItems.Clear();

            // Computed before groupedTickmarks is replaced, from the map as it stands at this
            // point. The result is what the grouper receives as the current selection.
            List<ReviewItem> selectedItemsReviewItems = SelectedReviewItems();

            StatementTickmarksToReviewItems = draggedTickmarkToReviewItem;

            // Rebuilds immediately, unlike the render methods, and leaves recalculateTickmarks
            // unchanged.
            groupedTickmarks = tickmarkGrouper.CreateGroupedTickmarks(StatementTickmarksToReviewItems.Values.ToList(), selectedItemsReviewItems, suggestionBoxStatementLocations,
                out List<ReviewItem> reviewItemsToDraw);

            singleTickmarks  = GetSingleTickmarks(reviewItemsToDraw);
        }

        private List<ReviewItem> SelectedReviewItems()
        {
            List<ReviewItem> selectedItemsReviewItems = new List<ReviewItem>();
            // The result may contain one review item more than once when two selected groups
            // overlap the same target.
            foreach (StatementGroupedTickmark selectedGroupedTickmark in selectedGroupedTickmarks)
            {
                selectedItemsReviewItems.AddRange(GetReviewItems(selectedGroupedTickmark));
            }

            return selectedItemsReviewItems;
        }
    }
}
