using System;
using System.Drawing;

namespace IxdeLia.Pdf.Parser.Models
{
    /// <summary>
    /// A rectangle in unrotated PDF page space (points, origin at the crop box's lower left, Y up).
    /// (Left, Top) is the corner at the start of the text's top edge; Width runs along the text
    /// direction, which is Angle radians counter-clockwise from the X axis (0 to 2π), and Height
    /// runs down from the top edge. BoundingRectangle is the axis-aligned box around it, with Y its
    /// lowest edge.
    /// </summary>
    public class OrientedRectangle
    {
        public OrientedRectangle(double left, double top, double width, double height, double angle)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            Angle = angle;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            double[] xs = { left, left + width * cos, left + height * sin, left + width * cos + height * sin };
            double[] ys = { top, top + width * sin, top - height * cos, top + width * sin - height * cos };
            double minX = Math.Min(Math.Min(xs[0], xs[1]), Math.Min(xs[2], xs[3]));
            double minY = Math.Min(Math.Min(ys[0], ys[1]), Math.Min(ys[2], ys[3]));
            double maxX = Math.Max(Math.Max(xs[0], xs[1]), Math.Max(xs[2], xs[3]));
            double maxY = Math.Max(Math.Max(ys[0], ys[1]), Math.Max(ys[2], ys[3]));
            BoundingRectangle = new RectangleF((float)minX, (float)minY, (float)(maxX - minX), (float)(maxY - minY));
        }

        public double Left { get; }

        public double Top { get; }

        public double Width { get; }

        public double Height { get; }

        public double Angle { get; }

        public RectangleF BoundingRectangle { get; }
    }
}
