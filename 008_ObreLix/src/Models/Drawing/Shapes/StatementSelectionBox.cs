/*
 * Builds a rectangle from two opposite corners given in any order, then passes its edges, page
 * number and pen and fill colors to DrawSelectionRectangle.
 */
namespace ObreLix.Models.Drawing.Shapes
{
    using System.Drawing;

    using ObreLix.Interfaces;

    public class StatementSelectionBox : IDrawableShape
    {
        public System.Drawing.RectangleF LocationBox { get; private set; }

        public int PageNumber;

        public System.Drawing.Color PenColor;

        public System.Drawing.Color FillColor;

        public StatementSelectionBox(int _pageNumber, float _x1, float _y1, float _x2, float _y2, System.Drawing.Color foregroundColor, System.Drawing.Color backgroundColor)
        {
            // x1 and y1 take the smaller coordinates; x2 holds the larger y and y2 the larger x,
            // so the width is y2 - x1 and the height is x2 - y1. For corners (10, 40) and (4, 20):
            // x1 is 4, y1 is 20, x2 is 40 and y2 is 10, which gives a box at (4, 20) of size 6 by
            // 20.
            float x1 = (_x1 < _x2) ? _x1 : _x2;
            float y1 = (_y1 < _y2) ? _y1 : _y2;
            float x2 = (_y1 > _y2) ? _y1 : _y2;
            float y2 = (_x1 > _x2) ? _x1 : _x2;
            this.PageNumber = _pageNumber;
            this.LocationBox = new System.Drawing.RectangleF(x1, y1, y2 - x1, x2 - y1);
            this.PenColor = foregroundColor;
            this.FillColor = backgroundColor;
        }

        public void Draw(ObreLix.Interfaces.IStatementPageDrawer drawer)
        {
            drawer.DrawSelectionRectangle(
                this.PageNumber,
                this.LocationBox.Left, this.LocationBox.Top, this.LocationBox.Right, this.LocationBox.Bottom,
                this.PenColor, this.FillColor);
        }
    }
}
