/*
 * An underline shape that stores its corners as a rectangle and is drawn by DrawUnderline with a
 * fixed width of 2 and its own color, page and angle.
 */
namespace ObreLix.Models.Drawing.Shapes
{
    using System.Drawing;

    using ObreLix.Interfaces;

    public class StatementUnderline : IDrawableShape
    {
        public RectangleF Target { get; private set; }

        public int PageNumber { get; private set; }

        private const float UNDERLINE_WIDTH = 2;
        private readonly System.Drawing.Color color;
        public int Angle { get; private set; }


        public StatementUnderline(Color _color, int _pageNumber, float _x1, float _y1, float _x2, float _y2, int _angle)
        {
            // The corners are not reordered, so if x1 is greater than x2 the Width is negative;
            // Draw passes X, Y, Right and Bottom, which give back the corners as they were passed
            // in.
            this.Target = new RectangleF(_x1, _y1, _x2 - _x1, _y2 - _y1);
            this.color = _color;
            this.Angle = _angle;
            this.PageNumber = _pageNumber;
        }

        public void Draw(ObreLix.Interfaces.IStatementPageDrawer drawer)
        {
            drawer.DrawUnderline(this.color, UNDERLINE_WIDTH, this.PageNumber, this.Target.X, this.Target.Y, this.Target.Right, this.Target.Bottom, this.Angle);
        }
    }
}
