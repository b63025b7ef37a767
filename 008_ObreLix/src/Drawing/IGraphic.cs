/*
 * Declares the few drawing calls needed behind one interface: lines, filled and outlined
 * rectangles, text measurement and drawing text at integer coordinates.
 */
using System.Drawing;

namespace ObreLix.Drawing
{
    public interface IGraphic
    {
        void DrawLine(Pen pen, int rectLeft, int rectTop, int rectRight, int rectBottom);
        void FillRectangle(Brush brush, Rectangle rect);
        void DrawRectangle(Pen pen, Rectangle rect);
        SizeF MeasureString(string text, Font font);
        void DrawString(string text, Font fittedFont, SolidBrush solidBrush, int rectLeft, int rectTop);
    }
}
