/*
 * Holds one reference page's tickmarks, review items and indexed-value underlines, and turns them
 * into the list of shapes to draw. The drawable items factory turns context items and review items
 * into tickmarks again on every render. Indexed values become underlines once, when added, and are
 * kept as dictionary keys. RenderPage takes a read-only path, which first applies any pending
 * drag, or an interactive path, which starts with the underlines under the cursor. Both paths
 * include the highlight set by SelectReviewItem.
 */
namespace ObreLix.Models.Drawing.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using IxdeLia.Index.Processor.Models;

    using QualeZo.Models;

    using ObreLix.Interfaces;
    using ObreLix.Models.Drawing.Pages.Base;
    using ObreLix.Models.Drawing.Shapes;

    public class ReferencePage : BaseDrawablePage, IReferencePage, IIndexValueContainer, IReviewContextItemsContainer
    {
        #region Fields

        /// <summary>
        /// Duplicates are kept out by AddReviewItem; RemoveReviewItem drops the first item equal to
        /// its argument.
        /// </summary>
        private readonly List<ReviewItem> reviewItems;

        /// <summary>
        /// Keys are the underline shapes that HoverableToDraw tests against the cursor;
        /// StatementUnderline does not override Equals, so keys compare by reference.
        /// </summary>
        private readonly Dictionary<StatementUnderline, IndexValue<decimal>> underlinesToIndexedLocations;

        /// <summary>
        /// GetReferenceTickmarks returns this list itself, not a copy, so a caller that changes it
        /// changes what gets rendered.
        /// </summary>
        private readonly List<ReviewContextItem> contextItems;

        /// <summary>
        /// Tickmark moved by DragItems; this class only clears it, in CommitDragging, and
        /// TrySelectDraggableItemUnderCursor returns false here, so any value comes from a derived
        /// page.
        /// </summary>
        protected StatementTickmark selectedTickmark;

        #endregion

        #region Constructors

        public ReferencePage(IDrawableItemsFactory drawableItemsFactory, int pageNumber)
            : base(drawableItemsFactory, pageNumber)
        {
            this.underlinesToIndexedLocations = new Dictionary<StatementUnderline, IndexValue<decimal>>();
            this.contextItems = new List<ReviewContextItem>();
            this.reviewItems = new List<ReviewItem>();
        }

        #endregion

        public List<ReviewContextItem> GetReferenceTickmarks()
        {
            return this.contextItems;
        }

        public void AddReferenceTickmark(ReviewContextItem reviewContextItem)
        {
            this.contextItems.Add(reviewContextItem);
        }

        public void RemoveReferenceTickmark(ReviewContextItem reviewContextItem)
        {
            this.contextItems.Remove(reviewContextItem);
        }

        public void RemoveReviewItem(ReviewItem reviewItem)
        {
            this.reviewItems.Remove(reviewItem);
        }

        public override List<IDrawableShape> RenderPage(bool isReadonly = false)
        {
            if (isReadonly)
            {
                // only read tickmarks.
                return this.RenderReadonlyPage();
            }
            else
            {
                return this.RenderInteractivePage();
            }
        }

        public override void SelectReviewItem(ObreLix.Views.Controls.StatementPoint statementPoint)
        {
            // The point's coordinates are cast to float to build the box for the highlight; the
            // highlight is stored in CenterStatementPoint and drawn on the next render.
            var locationBox = new RectangleF((float)statementPoint.X, (float)statementPoint.Y, (float)statementPoint.Width, (float)statementPoint.Height);

            this.CenterStatementPoint = this.DrawableItemsFactory.CreateContextItemHighlight(
                statementPoint.Page,
                locationBox);
        }
        /// <summary>
        /// Method for rendering the Original/Reference document page only having the tickmark shapes.
        /// </summary>
        protected virtual List<IDrawableShape> RenderReadonlyPage()
        {
            var allTickmarksAndUnderlines = new List<IDrawableShape>();

            if (this.CenterStatementPoint != null)
            {
                allTickmarksAndUnderlines.Add(this.CenterStatementPoint);
            }

            // A pending drag is applied before shapes are collected; only the read-only path does
            // this.
            this.DragItems();

            allTickmarksAndUnderlines.AddRange(this.GetVisibleTickmarks());
            allTickmarksAndUnderlines.AddRange(this.GetSearchResultToDraw());

            return allTickmarksAndUnderlines;
        }

        protected virtual List<IDrawableShape> RenderInteractivePage()
        {
            // only working documents can have the mouse over events.
            var allTickmarksAndUnderlines = new List<IDrawableShape>();

            // Underlines are included only while the cursor is over them, and they come first in
            // the returned list, ahead of the highlight and the tickmarks.
            allTickmarksAndUnderlines.AddRange(this.HoverableToDraw());

            if (this.CenterStatementPoint != null)
            {
                allTickmarksAndUnderlines.Add(this.CenterStatementPoint);
            }

            allTickmarksAndUnderlines.AddRange(this.GetVisibleTickmarks());
            allTickmarksAndUnderlines.AddRange(this.GetSearchResultToDraw());
            return allTickmarksAndUnderlines;
        }

        protected override void DragItems()
        {
            if (this.Dragging && this.selectedTickmark != null)
            {
                this.selectedTickmark.Move(this.DraggingDeltaX, this.DraggingDeltaY);

                // Clearing the flag makes the delta apply once; without it every later render
                // would move the tickmark again by the same amount.
                this.Dragging = false;
            }
        }

        /// <summary>
        /// Get all tickmarks visible in this page
        /// </summary>
        /// <returns>the list of tickmarks</returns>
        private List<IDrawableShape> GetVisibleTickmarks()
        {
            var shapes = new List<IDrawableShape>();

            // Each render asks the factory for a new tickmark per item, so no tickmark shapes are
            // kept between renders.
            foreach (var contextItem in this.contextItems)
            {
                var stm = this.DrawableItemsFactory.CreateStatementTickmark(contextItem);

                // if null it's only coordinates, not for rendering
                if (stm.Position != null)
                {
                    // When the item already has a non-empty location, it is replaced by the
                    // location box of the tickmark built for it; an item whose location is still
                    // the empty rectangle keeps it.
                    if ((contextItem as SingleTickmark).TickmarkLocation != default(RectangleF))
                    {
                        (contextItem as SingleTickmark).TickmarkLocation = stm.Position.LocationBox;
                    }
                }

                shapes.Add(stm);
            }

            // Review items go through the same conversion as context items and follow them in the
            // list.
            foreach (var currentLeadSheetTickmark in this.reviewItems)
            {
                var stm = this.DrawableItemsFactory.CreateStatementTickmark(currentLeadSheetTickmark);

                // if null it's only coordinates, not for rendering
                if (stm.Position != null)
                {
                    if ((currentLeadSheetTickmark as SingleTickmark).TickmarkLocation != default(RectangleF))
                    {
                        (currentLeadSheetTickmark as SingleTickmark).TickmarkLocation = stm.Position.LocationBox;
                    }
                }

                shapes.Add(stm);
            }

            return shapes;
        }

        private IEnumerable<IDrawableShape> HoverableToDraw()
        {
            var hoverable = new List<IDrawableShape>();

            var keys = this.underlinesToIndexedLocations.Keys;

            foreach (var item in keys)
            {
                if (this.CoordinatesHovered(item.Target))
                {
                    hoverable.Add(item);
                }
            }

            return hoverable;
        }

        public override bool IsHoveringInteractiveItems()
        {
            // Builds the whole hovered list only to test whether it is empty.
            return this.HoverableToDraw().Count() != 0;
        }

        public override IEnumerable<IDrawableShape> GetLastHoveringInteractiveItems()
        {
            return this.HoverableToDraw();
        }

        public override bool TrySelectDraggableItemUnderCursor()
        {
            return false;
        }

        public override void CommitDragging()
        {
            this.selectedTickmark = null;
        }

        /// <summary>
        /// The factory builds the underline from the indexed value and the pair is stored; the
        /// indexer overwrites an entry only if the factory returns an instance that is already a
        /// key.
        /// </summary>
        public void AddIndexedLocations(IndexValue<decimal> indexedValue)
        {
            var underline = this.DrawableItemsFactory.CreateStatementUnderline(indexedValue);
            this.underlinesToIndexedLocations[underline] = indexedValue;
        }

        public void AddReviewItem(ReviewItem newReviewItem)
        {
            // A new item is skipped when any held item's Target reports OverlapsSnip with it,
            // called with 0.99 and false; the first match ends the search, and an empty list
            // always accepts the item.
            var isAlreadyAddedReviewItemForSnip = this.reviewItems.FirstOrDefault(
               reviewItem => reviewItem.Target.OverlapsSnip(newReviewItem.Target, 0.99, false));

            if (isAlreadyAddedReviewItemForSnip == null)
            {
                this.reviewItems.Add(newReviewItem);
            }
        }

        public override void RecalculateTickmarks()
        {
           // We dont have tick marks and underline.
        }

        public override void SelectItems(RectangleF locationBox, bool calculationMode)
        {
                // Not implemented
        }

        public override RectangleF GetSelectedTickmarksBoundingBox()
        {
            return this.selectedTickmark.LocationBox;
        }
    }
}
