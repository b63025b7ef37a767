/*
 * Extension helpers that compare two statement positions within a tolerance and hit-test double
 * coordinates against a float page rectangle.
 */
using System;
using System.Drawing;
using System.Numerics;

namespace ObreLix.Views.Controls
{
    public static class PointHelpers
    {
        /// <summary>
        /// True when any of X, Y, Width or Height differs by more than tolerance, or the pages
        /// differ; e.g. X 10.00005 against 10.0 stays within the default 0.0001.
        /// </summary>
        public static bool DiffersSignificantly(this StatementPoint @this, StatementPoint statementPoint, double tolerance = 0.0001)
        {
            return Math.Abs(@this.X - statementPoint.X) > tolerance ||
                   Math.Abs(@this.Y - statementPoint.Y) > tolerance ||
                   Math.Abs(@this.Width - statementPoint.Width) > tolerance ||
                   Math.Abs(@this.Height - statementPoint.Height) > tolerance ||
                   @this.Page != statementPoint.Page;
        }

        /// <summary>
        /// Hit test of a statement position (double coordinates) against a page rectangle.
        /// </summary>
        public static bool Contains(this RectangleF rectangle, double x, double y)
        {
            // Both doubles are narrowed to float before the test, so they are rounded to float
            // precision.
            return rectangle.Contains((float)x, (float)y);
        }
    }
}
