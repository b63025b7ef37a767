/*
 * Adapts a DevExpress PdfGraphics to IGraphic by forwarding every member to the same-named
 * PdfGraphics call, so PdfDrawer's drawing and text measuring go straight into PDF page content.
 */
using System.Drawing;
using DevExpress.Pdf;

namespace ObreLix.Drawing
{
    public class PdfFileGraphic : IGraphic
    {
        /// <summary>
        /// Target PDF surface supplied by the caller and used by every member.
        /// </summary>
        private readonly PdfGraphics graphics;

        public PdfFileGraphic(PdfGraphics graphics)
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
