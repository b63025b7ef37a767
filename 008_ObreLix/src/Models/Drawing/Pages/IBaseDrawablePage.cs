using System.Collections.Generic;
using System.Drawing;
using IxdeLia.Index.Processor.Search;
using QualeZo.Models;
using ObreLix.Interfaces;
using ObreLix.Models.Settings;
using ObreLix.Views.Controls;

namespace ObreLix.Models.Drawing.Pages
{
    /// <summary>
    /// A page that can be drawn and interacted with.
    /// </summary>
    public interface IBaseDrawablePage
    {
        int PageNumber { get; }

        /// <summary>
        /// Sets the corners of the visible border.
        /// </summary>
        /// <param name="rectLeft">x coordinate of the top left corner of the visible area in pixels.</param>
        /// <param name="rectTop">y coordinate of the top left corner of the visible area in pixels.</param>
        /// <param name="rectRight">x coordinate of the bottom right corner of the visible area in pixels.</param>
        /// <param name="rectBottom">y coordinate of the bottom right corner of the visible area in pixels.</param>
        void SetVisibleBoundaries(float rectLeft, float rectTop, float rectRight, float rectBottom);

        /// <summary>
        /// Renders a page of a pdf inside the boundaries of a given rectangle.
        /// </summary>
        /// <param name="isReadonly">Rendering should be read-only mode.</param>
        /// <returns>The pdf page element inside the boundaries of a given rectangle.</returns>
        List<IDrawableShape> RenderPage(bool isReadonly = false);

        /// <summary>
        /// Hover state comes from the last HoverItems call.
        /// </summary>
        bool IsHoveringInteractiveItems();

        IEnumerable<IDrawableShape> GetLastHoveringInteractiveItems();

        void HoverItems(StatementPoint cursorStatementPoint);

        /// <summary>
        /// Drag steps only request a move; CommitDragging makes it final.
        /// </summary>
        void RequestToDragSelectedItems(float x, float y);

        /// <summary>
        /// Returns false when no draggable item lies under the cursor, and no drag should start.
        /// </summary>
        bool TrySelectDraggableItemUnderCursor();

        /// <summary>
        /// Ends the drag and keeps the new positions.
        /// </summary>
        void CommitDragging();

        #region Searching

        void AddSearchResult(SearchResult result);

        /// <summary>
        /// Clears the search highlights on the page.
        /// </summary>
        void ClearSearchResults();
        #endregion Searching

        #region Review Items

        /// <summary>
        /// Selects the review item at the given point.
        /// </summary>
        void SelectReviewItem(StatementPoint statementPoint);

        /// <summary>
        /// Tries to select the tickmark for the specified <see cref="ReviewItem"/>.
        /// </summary>
        /// <param name="item"><see cref="ReviewItem"/> to select Tickmark for.</param>
        /// <returns><see cref="StatementPoint"/> or null if not found.</returns>
        StatementPoint SelectReviewItem(ReviewItem item);
        
        /// <summary>
        /// Clears selected item
        /// </summary>
        void ClearSelectedItem();

        /// <summary>
        /// recalculates all tickmark positions
        /// </summary>
        void RecalculateTickmarks();

        /// <summary>
        /// Gets the bounding box for all of the drawed tickmarks for the current page.
        /// </summary>
        /// <returns>The box of the tickmarks.</returns>
        RectangleF GetSelectedTickmarksBoundingBox();
        
        /// <summary>
        /// Selects all tickmarks included in the provided rectangle.
        /// </summary>
        /// <param name="locationBox">The location box that contains the tickmarks that need to be selected.</param>
        /// <param name="calculationMode">Indicates where we're trying to add tickmarks to calculation and not just select.</param>
        void SelectItems(RectangleF locationBox, bool calculationMode);
        #endregion Review Items
    }
}
