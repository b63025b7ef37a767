/*
 * Keeps the per-page interaction state of a drawable statement page: the visible area, the current
 * hover point, a centred selection box, pending drag offsets and the search highlights shown on
 * the page. Callers set this state through the public setters. It is held in protected fields for
 * the abstract render, hit-test, selection and drag members that subclasses implement. Search
 * results are stored as a map from each factory-made highlight shape back to its result, and the
 * keys are what GetSearchResultToDraw hands out for drawing.
 */
using IxdeLia.Index.Processor.Search;
using QualeZo.Indexes;
using QualeZo.Models;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Views.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ObreLix.Models.Drawing.Pages.Base
{
    public abstract class BaseDrawablePage : IBaseDrawablePage
    {
        protected readonly IDrawableItemsFactory DrawableItemsFactory;

        /// <summary>
        /// Set from raw left, top, right and bottom arguments by SetVisibleBoundaries and read only
        /// by subclasses.
        /// </summary>
        protected RectangleF VisibilityBox;

        /// <summary>
        /// Last point passed to HoverItems; the one-argument CoordinatesHovered tests rectangles
        /// against it.
        /// </summary>
        protected StatementPoint HoverStatementPoint;

        /// <summary>
        /// Dotted box for the currently selected review item, or null after ClearSelectedItem.
        /// </summary>
        protected IDrawableShape CenterStatementPoint;

        /// <summary>
        /// Keyed by the highlight shape, so enumeration of the keys yields drawable items directly;
        /// duplicate results are filtered by value in AddSearchResult.
        /// </summary>
        protected Dictionary<StatementHighlight, SearchResult> StatementHighlightToSearchResults;

        /// <summary>
        /// Dragging and the two deltas only record a request; nothing here resets them, that is
        /// left to the subclass drag logic.
        /// </summary>
        protected bool Dragging;

        protected float DraggingDeltaX;

        protected float DraggingDeltaY;

        public abstract List<IDrawableShape> RenderPage(bool isReadonly = false);

        public abstract bool IsHoveringInteractiveItems();

        public abstract IEnumerable<IDrawableShape> GetLastHoveringInteractiveItems();

        public abstract bool TrySelectDraggableItemUnderCursor();

        public abstract void CommitDragging();

        protected abstract void DragItems();

        public abstract void RecalculateTickmarks();

        public abstract void SelectItems(RectangleF locationBox, bool calculationMode);

        public abstract RectangleF GetSelectedTickmarksBoundingBox();

        /// <summary>
        /// The page number is fixed at construction and every added search result must match it.
        /// </summary>
        protected BaseDrawablePage(IDrawableItemsFactory drawableItemsFactory, int pageNumber)
        {
            this.PageNumber = pageNumber;
            this.DrawableItemsFactory = drawableItemsFactory;
            this.StatementHighlightToSearchResults = new Dictionary<StatementHighlight, SearchResult>();
        }

        public int PageNumber { get; }

        public void SetVisibleBoundaries(float left, float top, float right, float bottom)
        {
            VisibilityBox = new RectangleF(left, top, right, bottom);
        }

        public void HoverItems(StatementPoint statementPoint)
        {
            HoverStatementPoint = statementPoint;
        }

        public void RequestToDragSelectedItems(float deltaX, float deltaY)
        {
            Dragging = true;
            DraggingDeltaX = deltaX;
            DraggingDeltaY = deltaY;
        }

        /// <summary>
        /// Throws ArgumentException for a result from another page; a result equal to one already
        /// stored is ignored, so the factory is not asked for a second highlight.
        /// </summary>
        public virtual void AddSearchResult(SearchResult searchResult)
        {
            if (searchResult.PageNumber != PageNumber)
                throw new ArgumentException("searchResult PageNumber must be equal to PageNumber", nameof(searchResult));

            // ContainsValue scans all stored results, so this check is linear in the number of
            // highlights on the page.
            if (StatementHighlightToSearchResults.ContainsValue(searchResult)) return;

            var statementHighlight = DrawableItemsFactory.CreateSearchHighlight(searchResult);
            StatementHighlightToSearchResults[statementHighlight] = searchResult;
        }

        public virtual void ClearSearchResults()
        {
            StatementHighlightToSearchResults.Clear();
        }

        public virtual void SelectReviewItem(StatementPoint statementPoint)
        {
            CenterStatementPoint = new StatementBox(
                statementPoint.Page,
                (float)statementPoint.X, (float)statementPoint.Y,
                (float)(statementPoint.X + statementPoint.Width),
                (float)(statementPoint.Y + statementPoint.Height),
                BorderStyle.StrongDotted
            );
        }

        /// <summary>
        /// Converts a review item into a page point, stores a dotted box around it as the centred
        /// selection and returns the point to the caller.
        /// </summary>
        public virtual StatementPoint SelectReviewItem(ReviewItem item)
        {
            StatementPoint statementPoint;
            // The stored TargetLocation is used when the item was an original suggestion, its
            // original status is not Suggestion, or it already has a non-default target location;
            // only a fresh suggestion with no location falls back to the Target corners.
            if (item.OriginalSuggestion || item.OriginalStatus != ReviewStatus.Suggestion ||
                item.TargetLocation != default)
            {
                statementPoint = new StatementPoint
                {
                    X = item.TargetLocation.X,
                    Y = item.TargetLocation.Y,
                    Width = item.TargetLocation.Width,
                    Height = item.TargetLocation.Height,
                    Page = item.Target.PageNumber
                };
            }
            else
            {
                // Size comes from the corner coordinates, e.g. X1=10, X2=50, Y1=20, Y2=30 gives
                // Width 40 and Height 10.
                statementPoint = new StatementPoint
                {
                    X = item.Target.X1,
                    Y = item.Target.Y1,
                    Width = item.Target.X2 - item.Target.X1,
                    Height = item.Target.Y2 - item.Target.Y1,
                    Page = item.Target.PageNumber
                };
            }

            // The box takes corners rather than a size: X=10 with Width=40 gives a right edge of
            // 50.
            CenterStatementPoint = new StatementBox(
                statementPoint.Page,
                (float)statementPoint.X, (float)statementPoint.Y,
                (float)(statementPoint.X + statementPoint.Width),
                (float)(statementPoint.Y + statementPoint.Height),
                BorderStyle.StrongDotted
            );
            return statementPoint;
        }

        public virtual void ClearSelectedItem()
        {
            CenterStatementPoint = null;
        }

        protected bool CoordinatesHovered(RectangleF rectangleF)
        {
            return CoordinatesHovered(rectangleF, HoverStatementPoint);
        }

        /// <summary>
        /// Only the point's X and Y are tested, not its width or height; RectangleF.Contains
        /// includes the left and top edges but excludes the right and bottom ones.
        /// </summary>
        protected bool CoordinatesHovered(RectangleF rectangleF, StatementPoint statementPoint)
        {
            if (statementPoint.Equals(null))
                return false;

            return rectangleF.Contains((float)statementPoint.X, (float)statementPoint.Y);
        }

        /// <summary>
        /// Deferred enumeration over the live key collection, so adding or clearing search results
        /// while a caller is still iterating makes the enumerator throw.
        /// </summary>
        protected IEnumerable<IDrawableShape> GetSearchResultToDraw()
        {
            foreach (var statementHighlight in StatementHighlightToSearchResults.Keys) yield return statementHighlight;
        }
    }
}
