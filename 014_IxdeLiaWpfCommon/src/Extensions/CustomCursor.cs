/*
 * Named custom cursors, with None as the zero default value.
 */
namespace IxdeLia.Wpf.Common.Extensions
{
    public enum CustomCursor
    {
        None,
        OpenHand,
        CloseHand,
        TextMarkup,
        CheckMarkup,
        CrossMarkup,
        DragDropDragCursor,
    }
}
