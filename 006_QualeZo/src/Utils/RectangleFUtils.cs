/*
 * Extension and static helpers on RectangleF for overlap tests, unions, centers, corner distances
 * and padded segment bounds. Per-axis overlap goes to NumberUtils.CoordsOverlap, RectanglesOverlap
 * uses RectangleFExtensions for the intersection and its area, and PointFHelper.IsPointNearLine
 * builds its box with ToExtendedRectangle.
 */
using QualeZo.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.Utils
{
    public static class RectangleFUtils
    {
        /// <summary>
        /// True when the intersection area exceeds overlapFraction of either rectangle's area, so a
        /// small rectangle lying inside a large one passes even though it covers little of the
        /// large one.
        /// </summary>
        public static bool RectanglesOverlap(this RectangleF a, RectangleF b, double overlapFraction)
        {
            var intersectingArea = RectangleFExtensions.Area(RectangleFExtensions.Intersection(a, b));
            return intersectingArea / RectangleFExtensions.Area(b) > overlapFraction || intersectingArea / RectangleFExtensions.Area(a) > overlapFraction;
        }

        public static bool XOverlapMoreThan(this RectangleF a, RectangleF b, double overlapFraction)
        {
            return NumberUtils.CoordsOverlap(a.Left, a.Right, b.Left, b.Right, overlapFraction);
        }
        public static bool YOverlapMoreThan(this RectangleF a, RectangleF b, double overlapFraction)
        {
            return NumberUtils.CoordsOverlap(a.Top, a.Bottom, b.Top, b.Bottom, overlapFraction);
        }

        /// <summary>
        /// Bounding box from the smallest Top and Left and the largest Bottom and Right; on an
        /// empty sequence Min throws.
        /// </summary>
        public static RectangleF Union(IEnumerable<RectangleF> rects)
        {
            var top = rects.Min(r => r.Top);
            var left = rects.Min(r => r.Left);
            var bottom = rects.Max(r => r.Bottom);
            var right = rects.Max(r => r.Right);
            return new RectangleF(left, top, right - left, bottom - top);
        }
        /// <summary>
        /// Folds the converted rectangles pairwise with RectangleF.Union; Aggregate without a seed
        /// throws on an empty sequence.
        /// </summary>
        public static RectangleF Union(IEnumerable<IConvertableToRectangleF> convertableToRectangleFs)
        {
            return convertableToRectangleFs.Select(loc => loc.ToRectangleF()).Aggregate(RectangleF.Union);
        }

        public static PointF GetCenter(this RectangleF rect)
        {
            return new PointF(rect.X + (rect.Width / 2), rect.Y + (rect.Height / 2));
        }

        /// <summary>
        /// The result depends only on CoordsOverlap passing with a fraction of 0.5 on both the
        /// horizontal and the vertical span.
        /// </summary>
        public static bool RectangleIsContainedInTargetRectangle(RectangleF rect, RectangleF target)
        {
            bool x = NumberUtils.CoordsOverlap(rect.Left, rect.Right, target.Left, target.Right, 0.5);
            bool y = NumberUtils.CoordsOverlap(rect.Top, rect.Bottom, target.Top, target.Bottom, 0.5);
            return x && y;
        }
        /// <summary>
        /// Euclidean distance between the two Top-Left corners.
        /// </summary>
        public static double GetTopLeftCornerDistance(this RectangleF a, RectangleF b)
        {
            double yDiff = a.Top - b.Top;
            double xDiff = a.Left - b.Left;
            return Math.Sqrt(yDiff * yDiff + xDiff * xDiff);
        }

        /// <summary>
        /// Axis-aligned box around the two points, grown by buffer on each side; e.g. (0,0) and
        /// (10,5) with buffer 2 give left -2, top -2, right 12, bottom 7.
        /// </summary>
        public static RectangleF ToExtendedRectangle(PointF startPoint, PointF endPoint, int buffer)
        {
            return RectangleF.FromLTRB(
                Math.Min(startPoint.X, endPoint.X) - buffer,
                Math.Min(startPoint.Y, endPoint.Y) - buffer,
                Math.Max(startPoint.X, endPoint.X) + buffer,
                Math.Max(startPoint.Y, endPoint.Y) + buffer
            );
        }
    }
}
