/*
 * Stores a rectangle on one page with a border style, and draws it through
 * IStatementPageDrawer.DrawRectangle. It serves as both target and position box for tickmarks.
 */
using ObreLix.Interfaces;
using System.Drawing;

namespace ObreLix.Models.Drawing.Shapes
{
    public class StatementBox : IDrawableShape
    {
        public BorderStyle borderStyle { get; private set; }

        public RectangleF LocationBox { get; set; }

        public int PageNumber { get; private set; }

        /// <summary>
        /// Converts corners into origin and size: (10,20) to (50,30) becomes a 40 by 10 rectangle
        /// at (10,20).
        /// </summary>
        public StatementBox(int _pageNumber, float _x1, float _y1, float _x2, float _y2, BorderStyle borderStyle)
            : this(_pageNumber, new RectangleF(_x1, _y1, _x2 - _x1, _y2 - _y1), borderStyle)
        {
        }

        public StatementBox(int _pageNumber, RectangleF _target, BorderStyle _borderStyle)
        {
            LocationBox = _target;
            PageNumber = _pageNumber;
            borderStyle = _borderStyle;
        }

        public void Draw(IStatementPageDrawer drawer)
        {
            drawer.DrawRectangle(PageNumber, LocationBox.Left, LocationBox.Top, LocationBox.Right, LocationBox.Bottom, borderStyle);
        }
    }
}
