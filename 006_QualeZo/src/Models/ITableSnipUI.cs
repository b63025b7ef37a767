/*
 * Drives the on-screen table snip from mouse input. Move, down and up events take the cursor
 * point. Hit tests find the snip menu button, the draggable handles and the header separator, and
 * UpdateTableCoordinates takes a start point and an end point.
 */
using IxdeLia.Domain.Enums;
using System.Drawing;

namespace QualeZo.Models
{
    public interface ITableSnipUI
    {
        TableSeparatorType SeparatorTypeBeingEdited { set; get; }
        PointF CursorLocation { get; set; }
        bool SnipMenuButtonHovered { get; set; }
        bool IsInDraggingMode { get; }

        void MouseMove(Point cursorLocation);

        bool MouseUp(Point cursorLocation);

        void MouseDown(Point cursorLocation);

        bool PointIsOnSnipMenuButton(Point point);

        /// <summary>
        /// The out parameter reports which separator type the point lies over.
        /// </summary>
        bool PointOverDraggableHandle(Point point, out TableSeparatorType tableSeparatorType);

        bool PointOverHeaderSeparator(Point point);

        bool IsClickableAreaWithinSnip(Point cursorLocation);

        RectangleF GetSnipMenuRect();

        void UpdateTableCoordinates(PointF startPoint, PointF endPoint, bool onMouseUp);

        bool IsCursorInHeaderArea();
    }
}
