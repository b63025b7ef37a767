/*
 * Holds a colour and a vertical fraction and passes both to IScrollbarDrawer.DrawRectangle. The
 * factory sets Y to the page number divided by the total page count.
 */
using ObreLix.Interfaces;
using System.Drawing;

namespace ObreLix.Models.Drawing.Shapes
{
    public class ScrollbarHighlight
    {
        public Color Color { get; private set; }
        public double Y { get; private set; }

        public ScrollbarHighlight(Color _color, double _y)
        {
            Color = _color;
            Y = _y;
        }

        public void Draw(IScrollbarDrawer drawer)
        {
            drawer.DrawRectangle(Color, Y);
        }
    }
}
