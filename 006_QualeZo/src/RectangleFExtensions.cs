/*
 * Geometry helpers for RectangleF and Rectangle: midpoints, area, bounding-box union, padded
 * overlap tests, offsets and copies, plus picking the item with the smallest area from shapes
 * convertible to rectangles. None of them alters the rectangle passed in; results are new values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QualeZo.Interfaces;

namespace QualeZo
{
    public static class RectangleFExtensions
    {
        public static float MiddleX(this RectangleF rect) => (rect.Left + rect.Right) / 2;
        public static float MiddleY(this RectangleF rect) => (rect.Top + rect.Bottom) / 2;

        /// <summary>
        /// Returns the bounding box of both rectangles. Example: (0,0,2,2) and (1,1,3,3) give left
        /// 0, top 0, right 4 and bottom 4, so (0,0,4,4).
        /// </summary>
        public static RectangleF Union(this RectangleF rect, RectangleF other)
        {
            float minT = Math.Min(rect.Top, other.Top);
            float minL = Math.Min(rect.Left, other.Left);

            float maxB = Math.Max(rect.Bottom, other.Bottom);
            float maxR = Math.Max(rect.Right, other.Right);

            return new RectangleF(minL, minT, maxR - minL, maxB - minT);
        }

        /// <summary>
        /// Smallest box holding all the rectangles; RectangleF.Empty when there are none.
        /// </summary>
        public static RectangleF Union(this IEnumerable<RectangleF> rects)
        {
            return rects.DefaultIfEmpty(RectangleF.Empty).Aggregate((union, next) => union.Union(next));
        }

        public static float Area(this RectangleF rect)
        {
            return rect.Width * rect.Height;
        }

        /// <summary>
        /// Only other is shrunk, by padding on every side, before the overlap test, so rect must
        /// reach more than padding into other. Example: other (0,0,10,10) with padding 2 becomes
        /// (2,2,6,6).
        /// </summary>
        public static bool IntersectsWithPadding(this RectangleF rect, RectangleF other, float padding)
        {
            var rectPadding = new RectangleF(other.Location, other.Size);
            rectPadding.Inflate(-padding, -padding);

            return rect.IntersectsWith(rectPadding);
        }

        public static RectangleF Move(this RectangleF rect, float offsetX, float offsetY) => new RectangleF(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);

        public static Rectangle Move(this Rectangle rect, int offsetX, int offsetY) => new Rectangle(rect.X + offsetX, rect.Y + offsetY, rect.Width, rect.Height);

        /// <summary>
        /// Intersect runs on the copy, so the argument is left as is. With no overlap the result is
        /// RectangleF.Empty.
        /// </summary>
        public static RectangleF Intersection(this RectangleF rect, RectangleF rect2)
        {
            var copy = Copy(rect);
            copy.Intersect(rect2);
            return copy;
        }

        public static RectangleF Copy(this RectangleF rect)
        {
            return new RectangleF(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static RectangleF OffsetCopy(this RectangleF rect, PointF offset)
        {
            var copy = Copy(rect);
            copy.Offset(offset);
            return copy;
        }

        /// <summary>
        /// Returns default for null or empty input. On equal areas the earliest item wins, because
        /// only a strictly smaller area replaces the current pick.
        /// </summary>
        public static T? GetSmallestArea<T>(IList<T> items) where T : IConvertableToRectangleF
        {
            if (items == null || items.Count == 0)
            {
                return default;
            }

            var smallest = items[0];
            var smallestArea = Area(smallest.ToRectangleF());

            foreach (var item in items.Skip(1))
            {
                if (Area(item.ToRectangleF()) < smallestArea)
                {
                    smallest = item;
                    smallestArea = Area(item.ToRectangleF());
                }
            }

            return smallest;
        }
    }
}
