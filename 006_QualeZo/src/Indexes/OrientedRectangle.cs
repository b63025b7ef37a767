/*
 * Immutable record of a rectangle's position, size and angle together with a separate axis-aligned
 * bounding rectangle.
 */
using IxdeLia.Index.Processor.Interfaces;
using System.Drawing;

namespace QualeZo.Indexes
{
    internal class OrientedRectangle : IOrientedRectangle
    {
        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
        public double Angle { get; }
        public RectangleF BoundingRectangle { get; }

        /// <summary>
        /// Stores each argument as given, and nothing checks that the bounding rectangle matches
        /// the other five values.
        /// </summary>
        internal OrientedRectangle(double x, double y, double width, double height, double angle, RectangleF boundingRectangle)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Angle = angle;
            BoundingRectangle = boundingRectangle;
        }
    }
}
