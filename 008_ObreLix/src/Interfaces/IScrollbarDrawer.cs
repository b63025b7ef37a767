using System.Drawing;

namespace ObreLix.Interfaces
{
    /// <summary>
    /// Draws markers beside the scrollbar that show where items lie in the document.
    /// </summary>
    public interface IScrollbarDrawer
    {
        /// <summary>
        /// Draws a line next to the scrollbar.
        /// </summary>
        /// <param name="color">The color of the line that shall be drawed.</param>
        /// <param name="y">The uppermost point on the y axis of the line that shall be drawed.</param>
        void DrawRectangle(Color color, double y);
    }
}
