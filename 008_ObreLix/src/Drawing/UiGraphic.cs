/*
 * Adapts a System.Drawing Graphics to IGraphic by forwarding every member to the same-named
 * Graphics call, so PdfDrawer can draw and measure text on screen as it does for PDF output.
 */
using System.Drawing;

namespace ObreLix.Drawing
{
    public class UiGraphic : IGraphic
    {
        /// <summary>
        /// Surface supplied by the caller and used by every member.
        /// </summary>
        private readonly Graphics graphics;

        public UiGraphic(Graphics graphics)
        {
            this.graphics = graphics;
        }

        public void DrawLine(Pen pen, int rectLeft, int rectTop, int rectRight, int rectBottom)
        {
            graphics.DrawLine(pen, rectLeft, rectTop, rectRight, rectBottom);
        }

        public void FillRectangle(Brush brush, Rectangle rect)
        {
            graphics.FillRectangle(brush, rect);
        }

        public void DrawRectangle(Pen pen, Rectangle rect)
        {
            graphics.DrawRectangle(pen, rect);
        }
        public void DrawString(string text, Font fittedFont, SolidBrush solidBrush, int rectLeft, int rectTop)
        {
            graphics.DrawString(text, fittedFont, solidBrush, rectLeft, rectTop);
        }
        public SizeF MeasureString(string text, Font font)
        {
            return graphics.MeasureString(text, font);
        }
    }
}
