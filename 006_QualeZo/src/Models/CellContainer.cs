/*
 * Groups table cells into a list whose extent is the union of their rectangles, and grows one
 * group by taking cells from another. Both merge methods move accepted cells out of the other
 * container into this one, either cell by cell or column by column. A step is skipped when the
 * grown extent would touch any blocking rectangle within one unit of padding. The extent is
 * recomputed after each accepted step, so later candidates are tested against the enlarged area.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QualeZo.Utils;

namespace QualeZo.Models
{
    public class CellContainer : List<TableCell>
    {
        /// <summary>
        /// Only the two union rectangles are compared, so two groups can count as overlapping even
        /// when no pair of their cells touches, for example two L-shaped groups whose bounding
        /// boxes cross.
        /// </summary>
        public bool Overlaps(CellContainer other)
        {
            var rect = GetUnionRectangle();
            var otherRect = other.GetUnionRectangle();

            if (rect.IntersectsWith(otherRect))
            {
                return true;
            }

            return false;
        }

        public void TryMergeOverlapping(CellContainer other, List<RectangleF> blockingRects)
        {
            // It's possible we're trying to merge into ourselves so don't do anything.
            if (this.SequenceEqual(other) ||
                !Overlaps(other))
            {
                return;
            }

            var addedCells = new List<TableCell>();

            var currentRectangle = GetUnionRectangle();
            foreach (var otherCell in other)
            {
                // Each cell is tested against the extent already grown by cells accepted earlier
                // in this loop, so accepting one cell can block a later one.
                var combinedRect = currentRectangle.Union(otherCell.Rectangle);
                if (blockingRects.Any(b => b.IntersectsWithPadding(combinedRect, padding: 1)))
                {
                    continue;
                }

                Add(otherCell);
                currentRectangle = GetUnionRectangle();

                // Keep track of added cells so we can remove them in a second step (avoid collection modification errors).
                addedCells.Add(otherCell);
            }

            foreach (var addedCell in addedCells)
            {
                other.Remove(addedCell);
            }
        }

        public void TryMergeNonOverlappingByColumns(CellContainer other, List<RectangleF> blockingRects)
        {
            // Columns are tried from the highest column number down, and each column moves as a
            // whole or not at all.
            var columns = other.GroupBy(cell => cell.Column).OrderByDescending(g => g.Key);
            var currentRectangle = GetUnionRectangle();

            foreach (var column in columns)
            {
                var columnRect = GetUnionRectangle(column.ToList());
                var combinedRect = currentRectangle.Union(columnRect);
                if (blockingRects.Any(b => b.IntersectsWithPadding(combinedRect, padding: 1)))
                {
                    continue;
                }

                AddRange(column.ToList());
                currentRectangle = GetUnionRectangle();
                // Removing by column number takes every cell of that column out of other, which
                // matches the cells AddRange just moved.
                other.RemoveAll(cell => cell.Column == column.Key);
            }
        }

        public RectangleF GetUnionRectangle()
        {
            return GetUnionRectangle(this);
        }

        private RectangleF GetUnionRectangle(List<TableCell> unionCells)
        {
            // An empty list gives a zero-size rectangle at the origin, and a single cell gives its
            // own rectangle, so the union helper only sees two or more rectangles.
            if (unionCells.Count == 0)
            {
                return new RectangleF();
            }

            if (unionCells.Count == 1)
            {
                return unionCells[0].Rectangle;
            }

            return RectangleFUtils.Union(unionCells.Select(cell => cell.Rectangle));
        }
    }
}
