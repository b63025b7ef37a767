/*
 * Geometry tests on PointF values: a per-axis box check, the perpendicular distance from a point
 * to the infinite line through two points, and a near-segment test that combines a padded box with
 * that distance.
 */
using System;
using System.Drawing;

namespace QualeZo.Utils
{
    public static class PointFHelper
    {
        public static bool ArePointsInRange(PointF pointOne, PointF pointTwo, int distance)
        {
            return Math.Abs(pointOne.X - pointTwo.X) < distance && Math.Abs(pointOne.Y - pointTwo.Y) < distance;
        }

        public static double GetDistanceFromLine(PointF startPoint, PointF endPoint, PointF point)
        {
            return Math.Abs((endPoint.X - startPoint.X) * (startPoint.Y - point.Y) - (startPoint.X - point.X) * (endPoint.Y - startPoint.Y)) / Math.Sqrt(Math.Pow(endPoint.X - startPoint.X, 2) + Math.Pow(endPoint.Y - startPoint.Y, 2));
        }
        public static bool IsPointNearLine(PointF startPoint, PointF endPoint, PointF point, int distance)
        {
            // The box from ToExtendedRectangle keeps the test within the segment's extent plus the
            // buffer, because GetDistanceFromLine measures to the infinite line; the point's
            // coordinates are truncated to ints first.
            return RectangleFUtils.ToExtendedRectangle(startPoint, endPoint, distance).Contains(new Point((int)point.X, (int)point.Y)) &&
                GetDistanceFromLine(startPoint, endPoint, point) < distance;
        }

    }
}
