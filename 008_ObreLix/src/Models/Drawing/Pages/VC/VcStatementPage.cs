/*
 * Builds, draws and edits the tickmarks on one statement page, using review-item lists that are
 * filtered by page number. GetTickmarksToDraw rebuilds the shapes when the single-tickmark map is
 * empty and no grouped tickmark is selected, or when the recalculate flag is set. In that rebuild,
 * TickmarkGrouper splits the PY items into grouped tickmarks, and the other sources become single
 * tickmarks keyed to their review items. Selection lives in each shape's IsSelected flag, which
 * hover, click, rectangle and Ctrl selection read and toggle. RenderPage applies a pending drag
 * before drawing, and CommitDragging later writes the moved positions back into the review items'
 * TickmarkLocation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QualeZo.Models;
using QualeZo.Services;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Pages.PY;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Views.Controls;

namespace ObreLix.Models.Drawing.Pages.VC
{
    /// <summary>
    /// One page's tickmark model: single tickmarks live as keys of StatementTickmarksToReviewItems,
    /// and grouped tickmarks live in groupedTickmarks.
    /// </summary>
    public class VcStatementPage : BaseDrawablePage
    {
        private readonly IList<ReviewItem> comments;
        private readonly IList<ReviewItem> icReviewItems;
        private readonly IList<ReviewItem> maReviewItems;
        /// <summary>
        /// PY items are the only source passed to the grouper in GetTickmarksToDraw, so they are
        /// the only items that can appear inside grouped tickmarks there.
        /// </summary>
        protected readonly IList<ReviewItem> pyReviewItems;
        private readonly TickmarkGrouper tickmarkGrouper;
        /// <summary>
        /// Set by AddReviewItem, RemoveReviewItem and RecalculateTickmarks, and cleared at the end
        /// of a rebuild in GetTickmarksToDraw, so the next draw rebuilds every shape.
        /// </summary>
        private bool recalculate;
        /// <summary>
        /// Holds the last rectangle passed to SelectItems, which SelectTickmarks tests against.
        /// </summary>
        protected RectangleF SelectionBox;
        private readonly List<StatementHighlight> textChangesHighlights = new List<StatementHighlight>();
        /// <summary>
        /// Rebuilt from icReferences on every rebuild, and drawn after the single and grouped
        /// tickmarks.
        /// </summary>
        private List<StatementTickmark> drawableReferences = new List<StatementTickmark>();
        private List<StatementTickmark> singleTickmarks = new List<StatementTickmark>();
        private List<StatementGroupedTickmark> groupedTickmarks = new List<StatementGroupedTickmark>();
        private List<ReviewContextItem> icReferences = new List<ReviewContextItem>();
        /// <summary>
        /// Holds this page's PY items that the grouper did not return as singles; GetReviewItems
        /// finds a group's members among these by target overlap.
        /// </summary>
        private List<ReviewItem> pyGroupedTickmarksReviewItems = new List<ReviewItem>();
        /// <summary>
        /// Keys are the shape objects, so lookups need the exact instance created during the last
        /// rebuild or AddReviewItem.
        /// </summary>
        public Dictionary<StatementTickmark, ReviewItem> StatementTickmarksToReviewItems { get; private set; } =
            new Dictionary<StatementTickmark, ReviewItem>();

        public VcStatementPage(IDrawableItemsFactory drawableItemsFactory, int pageNumber,
            IList<ReviewItem> maReviewItems, IList<ReviewItem> pyReviewItems, IList<ReviewItem> icReviewItems,
            IList<ReviewItem> comments)
            : base(drawableItemsFactory, pageNumber)
        {
            this.maReviewItems = maReviewItems;
            this.pyReviewItems = pyReviewItems;
            this.icReviewItems = icReviewItems;
            this.comments = comments;
            // The grouper shares the page's factory, so grouped shapes are built the same way as
            // single ones.
            tickmarkGrouper = new TickmarkGrouper(drawableItemsFactory);
        }

        /// <summary>
        /// Evaluated lazily on each enumeration, so it always reflects the current IsSelected
        /// flags.
        /// </summary>
        private IEnumerable<StatementTickmark> selectedSingleTickmarks
        {
            get
            {
                return StatementTickmarksToReviewItems
                    .Where(st => st.Key.IsSelected)
                    .Select(st => st.Key);
            }
        }

        /// <summary>
        /// Materialised into a list, so callers get a snapshot that later toggles do not change.
        /// </summary>
        private List<StatementGroupedTickmark> selectedGroupedTickmarks => groupedTickmarks
            .Where(gt => gt.IsSelected)
            .ToList();

        /// <summary>
        /// DragItems runs first so the shapes are drawn at their moved positions; hover shapes come
        /// first in the list, and the centre point is added last.
        /// </summary>
        public override List<IDrawableShape> RenderPage(bool isReadonly = false)
        {
            var itemsToDraw = new List<IDrawableShape>();
            DragItems();
            itemsToDraw.AddRange(HoverableToDraw());
            itemsToDraw.AddRange(GetTickmarksToDraw());
            itemsToDraw.AddRange(textChangesHighlights);
            itemsToDraw.AddRange(GetSearchResultToDraw());

            if (CenterStatementPoint != null) {
                itemsToDraw.Add(CenterStatementPoint);
            }

            return itemsToDraw;
        }

        public override bool IsHoveringInteractiveItems()
        {
            return PageHasTickmarks() && HoverableToDraw().Any();
        }

        public override IEnumerable<IDrawableShape> GetLastHoveringInteractiveItems()
        {
            return HoverableToDraw();
        }

        /// <summary>
        /// If the cursor is over an already selected tickmark, the selection is kept and true is
        /// returned so the drag moves everything selected; otherwise the selection is cleared and
        /// the tickmark under the cursor is toggled.
        /// </summary>
        public override bool TrySelectDraggableItemUnderCursor()
        {
            foreach (var tickmark in selectedSingleTickmarks) {
                if (tickmark.Position != null && CoordinatesHovered(tickmark.Position.LocationBox)) {
                    return true;
                }
            }

            foreach (var groupedTickmark in selectedGroupedTickmarks) {
                if (CoordinatesHovered(groupedTickmark.Position.LocationBox)) {
                    return true;
                }
            }

            ClearSelectedTickmarks();

            if (ToggleSingleTickmarkUnderCursorIsSelected()) {
                return true;
            }

            if (ToggleGroupedTickmarkUnderCursorIsSelected()) {
                return true;
            }

            return false;
        }

        public void ClearSelectedTickmarks()
        {
            foreach (var tickmark in selectedSingleTickmarks) {
                tickmark.IsSelected = false;
            }

            foreach (var groupedTickmark in selectedGroupedTickmarks) {
                groupedTickmark.IsSelected = false;
            }
        }

        /// <summary>
        /// Unions the boxes of all selected shapes, e.g. single (0,0,10,10) and grouped
        /// (20,5,10,10) give left 0, top 0, right 30, bottom 15, so the result is (0,0,30,15).
        /// </summary>
        public override RectangleF GetSelectedTickmarksBoundingBox()
        {
            if (!selectedSingleTickmarks.Any() && !selectedGroupedTickmarks.Any()) {
                return RectangleF.Empty;
            }

            // Single tickmarks contribute their own LocationBox, while grouped ones contribute
            // their Position box.
            var items = selectedSingleTickmarks
                .Select(t => t.LocationBox)
                .Concat(selectedGroupedTickmarks.Select(t => t.Position.LocationBox))
                .ToList();

            var left = items.Min(t => t.Left);
            var top = items.Min(t => t.Top);
            var right = items.Max(t => t.Right);
            var bottom = items.Max(t => t.Bottom);

            return new RectangleF(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Writes dragged positions back to the review items, so the moved layout survives a later
        /// rebuild from the source lists.
        /// </summary>
        public override void CommitDragging()
        {
            foreach (var groupedTickmark in selectedGroupedTickmarks) {
                // Members are stacked top to bottom in the order of their target tops.
                var reviewItems = GetReviewItems(groupedTickmark).OrderBy(ri => ri.TargetLocation.Top);

                float heightOffset = 0;

                foreach (var item in reviewItems) {
                    // Slices split the target's height evenly, e.g. a target 30 high with 3
                    // members gives slices 10 high at Position.Top plus 0, 10 and 20. A group with
                    // no members never reaches this division.
                    var singleTickmarkHeight = groupedTickmark.Target.LocationBox.Height / reviewItems.Count();
                    var width = groupedTickmark.Position.LocationBox.Width;
                    var left = groupedTickmark.Position.LocationBox.X;
                    var top = groupedTickmark.Position.LocationBox.Top + heightOffset;

                    item.TickmarkLocation = new RectangleF(left, top, width, singleTickmarkHeight);
                    heightOffset += singleTickmarkHeight;
                }
            }

            // A single tickmark's review item is found by shape identity and receives the shape's
            // current box.
            foreach (var item in selectedSingleTickmarks) {
                if (StatementTickmarksToReviewItems.TryGetValue(item, out var reviewItems)) {
                    reviewItems.TickmarkLocation = item.LocationBox;
                }
            }
        }

        /// <summary>
        /// Each pending delta is applied once; resetting Dragging stops repeated renders from
        /// moving the shapes again.
        /// </summary>
        protected override void DragItems()
        {
            if (!Dragging) {
                return;
            }

            foreach (var tickmark in selectedSingleTickmarks) {
                tickmark.Move(DraggingDeltaX, DraggingDeltaY);
            }

            foreach (var tickmark in selectedGroupedTickmarks) {
                tickmark.Move(DraggingDeltaX, DraggingDeltaY);
            }

            Dragging = false;
        }

        /// <summary>
        /// Replaces the selection with every tickmark whose Position intersects the rectangle.
        /// </summary>
        public override void SelectItems(RectangleF selectionRectangle, bool calculationMode)
        {
            SelectionBox = selectionRectangle;
            ClearSelectedTickmarks();
            SelectTickmarks();
        }

        /// <summary>
        /// Priority order: a hovered comment is returned alone, then the first hovered grouped
        /// tickmark with its target. Otherwise every hovered single tickmark is added with its
        /// target, so overlapping singles can yield several pairs.
        /// </summary>
        protected virtual IEnumerable<IDrawableShape> HoverableToDraw()
        {
            var itemsToDraw = new List<IDrawableShape>();
            var commentShape = GetHoverableComment();
            if (commentShape != null) {
                itemsToDraw.Add(commentShape);
                return itemsToDraw;
            }

            if (PageHasGroupedTickmarks()) {
                foreach (var tickmark in groupedTickmarks) {
                    if (tickmark.Position != null && CoordinatesHovered(tickmark.Position.LocationBox)) {
                        itemsToDraw.Add(tickmark.Position);
                        itemsToDraw.Add(tickmark.Target);
                        return itemsToDraw;
                    }
                }
            }

            if (!PageHasSingleTickmarks()) {
                return itemsToDraw;
            }

            foreach (var tickmark in StatementTickmarksToReviewItems.Keys) {
                if (tickmark.Position != null && CoordinatesHovered(tickmark.Position.LocationBox)) {
                    itemsToDraw.Add(tickmark.Position);
                    itemsToDraw.Add(tickmark.Target);
                }
            }

            return itemsToDraw;
        }

        protected virtual IEnumerable<IDrawableShape> GetTickmarksToDraw()
        {
            // Because && binds tighter than ||, this reads as (map empty and no grouped tickmark
            // selected) or recalculate.
            if ((StatementTickmarksToReviewItems == null ||
                !StatementTickmarksToReviewItems.Any()) &&
                selectedGroupedTickmarks.Count == 0 ||
                recalculate) {
                // Each source contributes only the items whose PageNumber matches this page.
                var reviewItems = Enumerable.Empty<ReviewItem>();

                if (maReviewItems != null) {
                    reviewItems = reviewItems.Concat(maReviewItems.Where(ri => ri.PageNumber == PageNumber));
                }

                if (icReviewItems != null) {
                    reviewItems = reviewItems.Concat(icReviewItems.Where(ri => ri.PageNumber == PageNumber));
                }

                if (icReferences != null) {
                    var rev = icReferences
                            .Where(ri => ri.PageNumber == PageNumber)
                            .ToList();

                    // The reference shapes are rebuilt from this page's references, and an empty
                    // result clears the previous shapes.
                    if (rev.Count() > 0) {
                        drawableReferences = rev.Select(c => DrawableItemsFactory.CreateStatementTickmark(c)).ToList();
                    } else {
                        drawableReferences = new List<StatementTickmark>();
                    }
                }

                if (comments != null) {
                    reviewItems = reviewItems.Concat(comments.Where(c => c.PageNumber == PageNumber));
                }

                if (pyReviewItems != null) {
                    var pageReviewItems = pyReviewItems.Where(ri => ri.PageNumber == PageNumber);

                    // The grouper returns the grouped shapes and, through the out list, the PY
                    // items left as singles.
                    groupedTickmarks = tickmarkGrouper.CreateGroupedTickmarks(
                        pageReviewItems.ToList(),
                        new List<ReviewItem>(), null,
                        out var singlePyReviewItems);

                    // PY items that are not singles are kept so grouped tickmarks can later be
                    // mapped back to their members.
                    pyGroupedTickmarksReviewItems = pageReviewItems
                        .Where(ri => !singlePyReviewItems.Contains(ri))
                        .ToList();

                    reviewItems = reviewItems.Concat(singlePyReviewItems);

                    // PY items passed as a manual test are added on top of the singles.
                    reviewItems = reviewItems.Concat(pyReviewItems
                        .Where(ri => ri.PageNumber == PageNumber && ri.Status == ReviewStatus.PassedAsManualTest));
                }

                // Items passed as a manual test get a comment-style shape, and all other items get
                // a plain tickmark shape; the whole map is replaced, including entries added
                // through AddReviewItem.
                StatementTickmarksToReviewItems = reviewItems
                    .ToDictionary(ri =>
                        ri.Status != ReviewStatus.PassedAsManualTest
                            ? (DrawableItemsFactory.CreateStatementTickmark(ri))
                            : DrawableItemsFactory.CreateStatementTickmarkComment(ri), ri => ri);

                recalculate = false;
            }

            return StatementTickmarksToReviewItems.Keys
                .Concat<IDrawableShape>(groupedTickmarks)
                .Concat<IDrawableShape>(drawableReferences);
        }


        /// <summary>
        /// Adds one highlight for the change and one for each sub-change, each sub-change
        /// highlighted with the parent change's type.
        /// </summary>
        public void AddChange(Change change)
        {
            var statementHighlight = DrawableItemsFactory.CreateTextHighlight(change);
            textChangesHighlights.Add(statementHighlight);
            foreach (var subChange in change.SubChanges) {
                textChangesHighlights.Add(DrawableItemsFactory.CreateTextHighlight(subChange, change.Type));
            }
        }

        /// <summary>
        /// Checks single tickmarks first and returns the item of the first one whose Position
        /// contains the point. For a grouped tickmark it returns the first member whose target
        /// overlaps the group's target.
        /// </summary>
        public ReviewItem GetReviewItem(StatementPoint statementPoint)
        {
            foreach (var singleTickmark in StatementTickmarksToReviewItems.Keys) {
                if (singleTickmark.Position != null &&
                    CoordinatesHovered(singleTickmark.Position.LocationBox, statementPoint)) {
                    return StatementTickmarksToReviewItems[singleTickmark];
                }
            }

            foreach (var tickmark in groupedTickmarks) {
                if (tickmark.Position != null && tickmark.Position.LocationBox.Contains(statementPoint.X,
                    statementPoint.Y)) {
                    return GetReviewItems(tickmark)?.First();
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on the target box rather than the tickmark box, and only singles that have a
        /// Position are considered.
        /// </summary>
        public ReviewItem GetReviewItemByTarget(StatementPoint statementPoint)
        {
            foreach (var singleTickmarkKV in StatementTickmarksToReviewItems) {
                var singleTickmark = singleTickmarkKV.Key;
                if (singleTickmark.Position != null &&
                    CoordinatesHovered(singleTickmark.Target.LocationBox, statementPoint)) {
                    return StatementTickmarksToReviewItems[singleTickmark];
                }
            }

            return null;
        }

        /// <summary>
        /// The direct insert shows the item until the next draw, which rebuilds from the source
        /// lists because recalculate is set.
        /// </summary>
        public void AddReviewItem(ReviewItem reviewItem)
        {
            StatementTickmarksToReviewItems.Add(DrawableItemsFactory.CreateStatementTickmark(reviewItem),
                reviewItem);
            recalculate = true;
        }

        public void RemoveReviewItem(ReviewItem reviewItem)
        {
            // Finds the first entry whose value matches the item; if none matches, the default
            // pair gives a null key and nothing changes.
            var statementTickmark = StatementTickmarksToReviewItems
                .FirstOrDefault(kv => kv.Value == reviewItem).Key;

            if (statementTickmark == null) {
                return;
            }

            // The shape is deselected before removal, so the shape object no longer counts as
            // selected.
            statementTickmark.IsSelected = false;
            StatementTickmarksToReviewItems.Remove(statementTickmark);
            recalculate = true;
        }

        /// <summary>
        /// Re-creates the shape, so it reflects the item's current data.
        /// </summary>
        public void UpdateReviewItem(ReviewItem reviewItem)
        {
            RemoveReviewItem(reviewItem);
            AddReviewItem(reviewItem);
        }

        /// <summary>
        /// Removes every reference whose target overlaps the given reference's target.
        /// </summary>
        public void RemoveLinkedReferences(ReviewContextItem reference)
        {
            if (icReferences.Any(r => r.TargetLocation.IntersectsWith(reference.TargetLocation))) {
                icReferences.RemoveAll(r => r.TargetLocation.IntersectsWith(reference.TargetLocation));
            }
        }

        /// <summary>
        /// Replaces any overlapping references with the new one, so one region keeps a single
        /// reference.
        /// </summary>
        public void AddLinkedReferences(ReviewContextItem reference)
        {
            RemoveLinkedReferences(reference);
            icReferences.Add(reference);
        }

        public void SetContextItems(List<ReviewContextItem> references)
        {
            // Stores the caller's list itself, so later Add and RemoveAll calls change that same
            // list.
            icReferences = references;
        }

        private IDrawableShape GetHoverableComment()
        {
            // Gathers items passed as a manual test from all three lists plus every comment,
            // without a page filter, and only items present in the current map can match.
            var commentTickmarks = Enumerable.Empty<ReviewItem>()
                .Concat(maReviewItems
                    .Where(x => x.Status == ReviewStatus.PassedAsManualTest))
                .Concat(icReviewItems
                    .Where(x => x.Status == ReviewStatus.PassedAsManualTest))
                .Concat(pyReviewItems
                    .Where(x => x.Status == ReviewStatus.PassedAsManualTest))
                .Concat(comments);

            foreach (var tickmark in commentTickmarks)
            {
                // With no single tickmarks there is nothing to hover, so the search stops.
                if (StatementTickmarksToReviewItems == null || StatementTickmarksToReviewItems.Count == 0) break;
                var singleTickmark = StatementTickmarksToReviewItems
                    .FirstOrDefault(o => o.Value == tickmark).Key;
                if (singleTickmark != null)
                    if (singleTickmark.Position != null && CoordinatesHovered(singleTickmark.Position.LocationBox))
                        return singleTickmark.Position;
            }

            return null;
        }

        private bool PageHasTickmarks()
        {
            return PageHasSingleTickmarks() || PageHasGroupedTickmarks();
        }

        private bool PageHasSingleTickmarks()
        {
            return StatementTickmarksToReviewItems != null && StatementTickmarksToReviewItems.Keys.Any();
        }

        private bool PageHasGroupedTickmarks()
        {
            return groupedTickmarks != null && groupedTickmarks.Any();
        }

        /// <summary>
        /// Group membership is geometric: a member is any remaining PY item whose target overlaps
        /// the group's target box.
        /// </summary>
        private List<ReviewItem> GetReviewItems(StatementGroupedTickmark groupedTickmark)
        {
            var reviewItems = new List<ReviewItem>();

            foreach (var ri in pyGroupedTickmarksReviewItems) {
                if (groupedTickmark.Target.LocationBox.IntersectsWith(ri.TargetLocation)) {
                    reviewItems.Add(ri);
                }
            }

            return reviewItems;
        }

        /// <summary>
        /// Re-applies each item's stored TickmarkLocation to its shape, then regroups. Because
        /// recalculate is set, the next GetTickmarksToDraw rebuilds from the source lists and
        /// replaces what is built here.
        /// </summary>
        public override void RecalculateTickmarks()
        {
            recalculate = true;
            var statementTickmarksToReviewItems = new Dictionary<StatementTickmark, ReviewItem>();

            foreach (var item in StatementTickmarksToReviewItems)
            {
                var tickmark = item.Key;

                // A stored location is applied only when it is not empty and differs from the
                // target box.
                if (tickmark.Position != null)
                    if (item.Value.TickmarkLocation != new RectangleF() && item.Value.TickmarkLocation != item.Key.Target.LocationBox)
                        tickmark.Position.LocationBox = item.Value.TickmarkLocation;

                statementTickmarksToReviewItems.Add(tickmark, item.Value);
            }

            // Clears the old map only after its entries have been copied into the new map.
            StatementTickmarksToReviewItems.Clear();
            // Selected group members are collected before groupedTickmarks is replaced, so the
            // selection of the old groups is passed to the grouper.
            var selectedReviewItems = SelectedReviewItems();
            StatementTickmarksToReviewItems = statementTickmarksToReviewItems;
            groupedTickmarks = tickmarkGrouper.CreateGroupedTickmarks(
                StatementTickmarksToReviewItems.Values.ToList(),
                    selectedReviewItems, null,
                    out var singlePyReviewItems);
            singleTickmarks = GetSingleTickmarks(singlePyReviewItems);
        }
        /// <summary>
        /// The item only gates whether toggling happens; what gets toggled is whatever lies under
        /// the cursor. The result is true if any single tickmark or any grouped tickmark is
        /// selected afterwards.
        /// </summary>
        public bool SelectItemByCtrl(ReviewItem item)
        {
            bool wasSelected = false;
            if (StatementTickmarksToReviewItems.ContainsValue(item) || pyGroupedTickmarksReviewItems.Contains(item))
            {
                if (ToggleSingleTickmarkUnderCursorIsSelected())
                    wasSelected = true;
                ToggleGroupedTickmarkUnderCursorIsSelected();

                if (selectedGroupedTickmarks.Any())
                    wasSelected = true;
            }
            return wasSelected;
        }
        public virtual bool HasSelectedItems()
        {
            return selectedSingleTickmarks.Count() != 0 || selectedGroupedTickmarks.Count != 0;
        }

        /// <summary>
        /// Collects the review items behind the selection; an item overlapping two selected groups
        /// is added once for each group.
        /// </summary>
        public List<ReviewItem> GetSelectedTickmarksToReviewItem()
        {
            var reviewItemsToModify = new List<ReviewItem>();

            foreach (var selectedGroupedTickmark in selectedGroupedTickmarks)
            {
                foreach (var reviewItem in pyGroupedTickmarksReviewItems)
                {
                    if (selectedGroupedTickmark.Target.LocationBox.IntersectsWith(reviewItem.TargetLocation))
                    {
                        reviewItemsToModify.Add(reviewItem);
                    }
                }
            }

            foreach (var singleTickmark in selectedSingleTickmarks)
            {
                // Single tickmarks are matched by equal LocationBox rather than by identity, so
                // the first entry with the same box wins.
                var item = StatementTickmarksToReviewItems.FirstOrDefault(tm => tm.Key.LocationBox == singleTickmark.LocationBox);

                if (item.Key != null && item.Value != null)
                {
                    reviewItemsToModify.Add(item.Value);
                }
            }

            return reviewItemsToModify;
        }

        /// <summary>
        /// Adds to the current selection without deselecting anything, which is why SelectItems
        /// clears first.
        /// </summary>
        private void SelectTickmarks()
        {
            foreach (var tickmark in groupedTickmarks)
            {
                if (tickmark.Position != null && SelectionBox.IntersectsWith(tickmark.Position.LocationBox))
                {
                    tickmark.IsSelected = true;
                }
            }

            foreach (var tickmark in StatementTickmarksToReviewItems.Keys)
            {
                if (tickmark.Position != null && SelectionBox.IntersectsWith(tickmark.Position.LocationBox))
                {
                    tickmark.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Toggles the first single tickmark whose box or target is hovered. It returns whether any
        /// single is selected afterwards, not only the toggled one.
        /// </summary>
        private bool ToggleSingleTickmarkUnderCursorIsSelected()
        {
            foreach (var tickmark in StatementTickmarksToReviewItems.Keys)
            {
                if (CoordinatesHovered(tickmark.LocationBox) || CoordinatesHovered(tickmark.Target.LocationBox))
                {
                    tickmark.IsSelected = !tickmark.IsSelected;
                    break;
                }
            }

            return selectedSingleTickmarks.Any();
        }

        /// <summary>
        /// Returns true whenever a grouped tickmark was toggled, even when the toggle deselected
        /// it.
        /// </summary>
        private bool ToggleGroupedTickmarkUnderCursorIsSelected()
        {
            foreach (var tickmark in groupedTickmarks)
            {
                if (tickmark.Position != null &&
                    (CoordinatesHovered(tickmark.Position.LocationBox) || CoordinatesHovered(tickmark.Target.LocationBox)))
                {
                    tickmark.IsSelected = !tickmark.IsSelected;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the members of all selected groups for the grouper.
        /// </summary>
        private List<ReviewItem> SelectedReviewItems()
        {
            var selectedReviewItems = new List<ReviewItem>();

            foreach (var selectedTickmark in selectedGroupedTickmarks)
            {
                selectedReviewItems.AddRange(GetReviewItems(selectedTickmark));
            }

            return selectedReviewItems;
        }

        /// <summary>
        /// Keeps the shapes whose item is in the given list or has passed as a manual test.
        /// </summary>
        private List<StatementTickmark> GetSingleTickmarks(List<ReviewItem> reviewItemsToDraw)
        {
            var tickmarksToDraw = new List<StatementTickmark>();

            foreach (var kv in StatementTickmarksToReviewItems)
            {
                var reviewItem = kv.Value;
                if (reviewItemsToDraw.Contains(reviewItem) || reviewItem.Status == ReviewStatus.PassedAsManualTest)
                {
                    tickmarksToDraw.Add(kv.Key);
                }
            }

            return tickmarksToDraw;
        }
    }
}
