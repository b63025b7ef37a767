/*
 * Extends the base statement page with a second set of tickmarks, called reference tickmarks, and
 * maps each one to the ReviewContextItem it was built from. Their Position boxes take part in hit
 * testing, hover drawing, area selection, toggling, dragging and gathering the selected review
 * items. These checks usually run before the code falls back to the base page's own tickmarks.
 * Selection is stored only in each tickmark's IsSelected flag, so the list of selected reference
 * tickmarks is rebuilt from the dictionary on every read. Rendering writes each tickmark's current
 * Position box back into its context item, so a position changed by dragging reaches the data
 * model.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using IxdeLia.Index.Processor.Models;
using QualeZo.Models;

using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Views.Controls;

namespace ObreLix.Models.Drawing.Pages.IC
{
    public class IcStatementPage : StatementPage, IIcStatementPage
    {
        public IcStatementPage(IDrawableItemsFactory _drawableItemsFactory, int _pageNumber) : base(_drawableItemsFactory, _pageNumber)
        {
        }

        /// <summary>
        /// Returns a new list of the context items, so the caller can change it without touching
        /// the page's dictionary.
        /// </summary>
        public List<ReviewContextItem> GetReferenceTickmarks()
        {
            if (referenceTickmarks == null)
            {
                return new List<ReviewContextItem>();
            }

            return referenceTickmarks.Values.ToList();
        }

        /// <summary>
        /// Returns the first indexed value whose rectangle intersects the given area, in dictionary
        /// enumeration order, or null when none does.
        /// </summary>
        public IndexValue<decimal> GetIndexedValue(RectangleF coordinates)
        {
            foreach (var kvp in UnderlinesToIndexedLocations)
            {
                var indexedValue = kvp.Value;

                if (indexedValue.Rectangle.IntersectsWith(coordinates))
                {
                    return indexedValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Tests only each tickmark's Position box against the point and returns the first match's
        /// context item; tickmarks without a Position are skipped.
        /// </summary>
        public ReviewContextItem GetContextItem(StatementPoint statementPoint)
        {
            foreach (var kvp in referenceTickmarks)
            {
                var tickmark = kvp.Key;

                if (tickmark.Position == null)
                {
                    continue;
                }

                if (CoordinatesHovered(tickmark.Position.LocationBox, statementPoint))
                {
                    return referenceTickmarks[tickmark];
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same search as GetContextItem, but tests the point against the tickmark's
        /// Target box, so hovering the referenced location also finds its context item.
        /// </summary>
        public ReviewContextItem GetContextItemFromTarget(StatementPoint statementPoint)
        {
            foreach (var kvp in referenceTickmarks)
            {
                var tickmark = kvp.Key;

                if (tickmark.Position == null)
                {
                    continue;
                }

                if (CoordinatesHovered(tickmark.Target.LocationBox, statementPoint))
                {
                    return referenceTickmarks[tickmark];
                }
            }

            return null;
        }

        /// <summary>
        /// If the cursor is over any already selected tickmark of either kind, this returns true
        /// and keeps the selection, so a following drag moves the whole group. Otherwise it clears
        /// both selections and toggles the first reference tickmark under the cursor. Only when no
        /// reference tickmark is hit does the base page try its own items.
        /// </summary>
        public override bool TrySelectDraggableItemUnderCursor()
        {
            foreach (var tickmark in SelectedTickmarks)
            {
                if (CoordinatesHovered(tickmark.LocationBox))
                {
                    return true;
                }
            }

            foreach (var tickmark in selectedReferenceTickmarks)
            {
                if (CoordinatesHovered(tickmark.Position.LocationBox))
                {
                    return true;
                }
            }

            // Clearing runs before the hit test below, so clicking an unselected tickmark leaves
            // it as the only selected one.
            ClearSelectedTickmarks();
            ClearSelectedReferenceTickmarks();

            foreach (var kvp in referenceTickmarks)
            {
                var tickmark = kvp.Key;

                if (tickmark.Position == null)
                {
                    continue;
                }

                if (CoordinatesHovered(tickmark.Position.LocationBox))
                {
                    tickmark.IsSelected = !(tickmark.IsSelected);

                    return true;
                }
            }

            if (base.TrySelectDraggableItemUnderCursor())
            {
                return true;
            }

            return false;
        }

        public override bool HasSelectedItems()
        {
            return SelectedTickmarks.Any() || selectedReferenceTickmarks.Any();
        }

        public override void SelectItems(RectangleF selectionRectangle, bool calculationMode)
        {
            // Reference selections are dropped first, so a new area selection replaces an older
            // one instead of adding to it.
            ClearSelectedReferenceTickmarks();

            base.SelectItems(selectionRectangle, calculationMode);
        }

        protected override void SelectTickmarks()
        {
            foreach (var kvp in referenceTickmarks)
            {
                var tickmark = kvp.Key;

                if (tickmark.Position == null)
                {
                    continue;
                }

                // Tickmarks whose context item has Comment status are left out of area selection,
                // although a direct click can still toggle them.
                if (SelectionBox.IntersectsWith(tickmark.Position.LocationBox) && (kvp.Value.Status != ReviewStatus.Comment))
                {
                    kvp.Key.IsSelected = true;
                }
            }

            base.SelectTickmarks();
        }

        protected override List<IDrawableShape> HoverableToDraw()
        {
            List<IDrawableShape> shapesToDraw = base.HoverableToDraw();

            // Hovering a reference tickmark draws its position, its target, and a highlight around
            // the target's box on this page.
            foreach (var tickmark in referenceTickmarks.Keys)
            {
                if (tickmark.Position == null)
                {
                    continue;
                }

                if (CoordinatesHovered(tickmark.Position.LocationBox))
                {
                    shapesToDraw.Add(tickmark.Position);
                    shapesToDraw.Add(tickmark.Target);
                    shapesToDraw.Add(DrawableItemsFactory.CreateReferenceHighlight(tickmark.Target.LocationBox, this.PageNumber));
                }
            }

            return shapesToDraw;
        }

        protected override List<IDrawableShape> GetSelections()
        {
            List<IDrawableShape> shapesToDraw = base.GetSelections();

            // Base selections take priority: when the base page returns any shapes, reference
            // selections are not drawn at all.
            if (shapesToDraw.Any())
            {
                return shapesToDraw;
            }

            foreach (var tickmark in selectedReferenceTickmarks)
            {
                if (tickmark.Position != null)
                {
                    shapesToDraw.Add(tickmark.Target);
                    shapesToDraw.Add(tickmark.Position);
                }
            }

            return shapesToDraw;
        }

        protected override void DragItems()
        {
            if (!Dragging)
            {
                return;
            }

            // Both kinds of tickmark move by the same delta, and resetting Dragging means each
            // delta is applied only once.
            foreach (var tickmark in SelectedTickmarks.Concat(selectedReferenceTickmarks))
            {
                tickmark.Move(DraggingDeltaX, DraggingDeltaY);
            }

            Dragging = false;
        }

        public void AddReferenceTickmark(ReviewContextItem reviewContextItem)
        {
            var tickmark = DrawableItemsFactory.CreateStatementTickmark(reviewContextItem);

            // Dictionary.Add throws if an equal tickmark key is already present, so each context
            // item is added once here and replaced through UpdateReferenceTickmark.
            referenceTickmarks.Add(tickmark, reviewContextItem);
        }

        /// <summary>
        /// Builds a fresh tickmark for a known context item and replaces the old one, keeping its
        /// selected state. When nothing matches, FirstOrDefault returns a default pair whose Key is
        /// null, and the new tickmark is simply added.
        /// </summary>
        public void UpdateReferenceTickmark(ReviewContextItem reviewContextItem)
        {
            var tickmark = DrawableItemsFactory.CreateStatementTickmark(reviewContextItem);

            var currentTickmark = referenceTickmarks
                .FirstOrDefault(kv => kv.Value == reviewContextItem)
                .Key;

            if (currentTickmark != null)
            {
                referenceTickmarks.Remove(currentTickmark);

                tickmark.IsSelected = currentTickmark.IsSelected;
            }

            referenceTickmarks.Add(tickmark, reviewContextItem);
        }

        /// <summary>
        /// The base shapes are returned unchanged; the loop only copies each tickmark's current
        /// Position box into its context item's TickmarkLocation.
        /// </summary>
        public override List<IDrawableShape> RenderPage(bool isReadonly = false)
        {
            List<IDrawableShape> shapes = base.RenderPage(isReadonly);

            foreach (var kvp in referenceTickmarks)
            {
                var tickmark = kvp.Key;
                var reviewItem = kvp.Value;
                if (tickmark.Position != null)
                {
                    reviewItem.TickmarkLocation = tickmark.Position.LocationBox;
                }
            }

            return shapes;
        }

        private readonly Dictionary<StatementTickmark, ReviewContextItem> referenceTickmarks = new Dictionary<StatementTickmark, ReviewContextItem>();

        /// <summary>
        /// Rebuilt on every access; because the result is a copy, code that loops over it can
        /// safely change IsSelected.
        /// </summary>
        private List<StatementTickmark> selectedReferenceTickmarks => referenceTickmarks.Keys.Where(t => t.IsSelected).ToList();

        protected override List<StatementTickmark> GetTickmarksToDraw()
        {
            List<StatementTickmark> statementTickmarkToReviewItemBoxes = new List<StatementTickmark>();
            // Base tickmarks come first and reference tickmarks after them, so reference tickmarks
            // are later in the drawing list.
            foreach (var tickmark in StatementTickmarksToReviewItems.Keys.Concat(referenceTickmarks.Keys))
            {
                statementTickmarkToReviewItemBoxes.Add(tickmark);
            }

            return statementTickmarkToReviewItemBoxes;
        }

        protected override bool ToggleTickmarkUnderCursorIsSelected()
        {
            foreach (var kvp in referenceTickmarks)
            {
                var tickmark = kvp.Key;

                if (tickmark.Position == null)
                {
                    continue;
                }

                // Unlike TrySelectDraggableItemUnderCursor, this toggles the tickmark when the
                // cursor is over either its Position box or its Target box.
                if (CoordinatesHovered(tickmark.Position.LocationBox) || CoordinatesHovered(tickmark.Target.LocationBox))
                {
                    tickmark.IsSelected = !(tickmark.IsSelected);

                    return true;
                }
            }

            if (base.ToggleTickmarkUnderCursorIsSelected())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When base tickmarks are selected, the method finds reference tickmarks with the same
        /// LocationBox, adds their review items, and then clears the reference selection. Otherwise
        /// it adds the review item of each selected reference tickmark. For example, two selected
        /// reference tickmarks and no selected base tickmarks give the base list plus two review
        /// items.
        /// </summary>
        public override List<ReviewItem> GetSelectedTickmarksToReviewItem()
        {
            List<ReviewItem> reviewItems = new List<ReviewItem>();

            reviewItems = base.GetSelectedTickmarksToReviewItem();

            if (SelectedTickmarks.Any())
            {
                foreach (var tickmark in SelectedTickmarks)
                {
                    // A default pair returned by FirstOrDefault has a null Key, and the check
                    // below skips it.
                    var tickmark2RC = referenceTickmarks.FirstOrDefault(tm => tm.Key.LocationBox == tickmark.LocationBox);
                    if (tickmark2RC.Key != null && tickmark2RC.Value != null)
                    {
                        reviewItems.Add(tickmark2RC.Value.ReviewItem);
                    }
                }

                ClearSelectedReferenceTickmarks();
            }
            else
            {
                foreach (var kvp in referenceTickmarks)
                {
                    var tickmark = kvp.Key;

                    if (tickmark.IsSelected)
                    {
                        reviewItems.Add(kvp.Value.ReviewItem);
                    }
                }
            }

            return reviewItems;
        }

        /// <summary>
        /// Context items that are not found are ignored; only the first entry whose value matches
        /// by == is removed.
        /// </summary>
        public void RemoveReferenceTickmark(ReviewContextItem reviewContextItem)
        {
            var tickmark = referenceTickmarks
                .FirstOrDefault(kv => kv.Value == reviewContextItem)
                .Key;

            if (tickmark != null)
            {
                referenceTickmarks.Remove(tickmark);
            }
        }

        protected override List<IDrawableShape> RenderInteractivePage()
        {
            return base.RenderInteractivePage();
        }

        protected override List<IDrawableShape> RenderReadonlyPage()
        {
            return base.RenderReadonlyPage();
        }

        /// <summary>
        /// Clears only reference tickmarks; base tickmarks are cleared by ClearSelectedTickmarks.
        /// </summary>
        private void ClearSelectedReferenceTickmarks()
        {
            foreach (var tickmark in selectedReferenceTickmarks)
            {
                tickmark.IsSelected = false;
            }
        }
    }
}
