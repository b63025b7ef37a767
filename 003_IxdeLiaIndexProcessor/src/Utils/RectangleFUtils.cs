/*
 * Tests RectangleF overlap by area or along one axis. Each test passes when the shared part
 * exceeds the given fraction of either operand. A bounding-box union is also provided.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace IxdeLia.Index.Processor.Utils
{
    internal static class RectangleFUtils
    {
        internal static bool RectanglesOverlap(this RectangleF a, RectangleF b, double overlapFraction)
        {
            // If a and b are both 10×10 and b is offset by 5 in X, the overlap is 50, which is 0.5
            // of each area.
            var overlap = a.Intersection(b).Area();
            return (overlap / b.Area() > overlapFraction || overlap / a.Area() > overlapFraction);
        }

        internal static bool XOverlapMoreThan(this RectangleF a, RectangleF b, double overlapFraction)
        {
            return CoordsOverlapMoreThan(a.Left, a.Right, b.Left, b.Right, overlapFraction);
        }

        internal static bool YOverlapMoreThan(this RectangleF a, RectangleF b, double overlapFraction)
        {
            return CoordsOverlapMoreThan(a.Top, a.Bottom, b.Top, b.Bottom, overlapFraction);
        }

        internal static RectangleF Union(this IEnumerable<RectangleF> rects)
        {
            // On an empty sequence, Min throws. Otherwise the result is the smallest rectangle
            // that encloses every input rectangle.
            var top = rects.Min(r => r.Top);
            var left = rects.Min(r => r.Left);
            var bottom = rects.Max(r => r.Bottom);
            var right = rects.Max(r => r.Right);
            return new RectangleF(left, top, (right - left), (bottom - top));
        }

        internal static bool CoordsOverlapMoreThan(double aStart, double aEnd, double bStart, double bEnd,
            double overlapFraction)
        {
            // A negative span is clamped to 0. For [0,10] and [5,40], the overlap of 5 is 0.5 of a
            // and about 0.14 of b, so a fraction of 0.3 passes through a.
            double overlap = Math.Max(0.0, Math.Min(aEnd, bEnd) - Math.Max(aStart, bStart));
            return overlap / (aEnd - aStart) > overlapFraction || overlap / (bEnd - bStart) > overlapFraction;
        }
    }
}
