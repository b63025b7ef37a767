/*
 * Stores a coloured rectangle on one page and fills it through the drawer's FillRectangle.
 */
using ObreLix.Interfaces;
using System.Drawing;

namespace ObreLix.Models.Drawing.Shapes
{
    public class StatementHighlight : IDrawableShape
    {
        public RectangleF LocationBox { get; private set; }

        public Color Color { get; set; }

        public int PageNumber { get; private set; }

        /// <summary>
        /// Takes corners, not size: (10,20) and (50,30) store a 40 by 10 box, and Draw passes Left,
        /// Top, Right and Bottom back out.
        /// </summary>
        public StatementHighlight(Color _color, int _pageNumber, float _x1, float _y1, float _x2, float _y2)
        {
            Color = _color;
            PageNumber = _pageNumber;
            LocationBox = new RectangleF(_x1, _y1, _x2 - _x1, _y2 - _y1);
        }

        public void Draw(IStatementPageDrawer drawer)
        {
            drawer.FillRectangle(Color, PageNumber, LocationBox.Left, LocationBox.Top, LocationBox.Right, LocationBox.Bottom);
        }
    }
}
