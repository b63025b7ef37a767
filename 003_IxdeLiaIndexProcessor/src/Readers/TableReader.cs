/*
 * Turns the indexed text found inside one page rectangle into a grid of cell bounds.
 * ReadTableInRectangle gathers the snips, groups their horizontal extents, padded by an estimated
 * space width, into column spans and their vertical extents into row spans. DetermineNewSeparators
 * turns the span ends into separator coordinates while keeping custom and removed separators from
 * an earlier pass. CreateCellRectangles then buckets each snip by its center between the active
 * separators and returns one bounding rectangle per cell. The returned separator lists can be
 * passed back in to recompute one axis while keeping the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Utils;

namespace IxdeLia.Index.Processor.Readers
{
    public static class TableReader
    {
        /// <summary>
        /// Used for rows as well as columns: a computed separator closer than this to any removed
        /// separator is not created.
        /// </summary>
        private const double COLUMN_SEPARATOR_MIN_DISTANCE = 2;
        /// <summary>
        /// Fraction of a snip's average character width added as padding on each side when grouping
        /// it into a column.
        /// </summary>
        private const double SPACE_WIDTH_FACTOR = 0.35;
        private const double MIN_ROW_OVERLAP = 0.62;


        public static TableCalculation ReadTableInRectangle(
            RectangleF rectangle,
            IDictionary<string, List<IndexedLocation>> stringIndex,
            int pageNumber,
            List<ITableSeparator> existingColumnSeparators = null,
            List<ITableSeparator> existingRowSeparators = null,
            bool recalculateColumnSeparators = true,
            bool recalculateRowSeparators = true)
        {

            var snipIndexedLocations = RectangleReader
                .ReadIndexedLocations(stringIndex, rectangle, pageNumber, 0.1, 0.5, false).ToList();
            // A rectangle with no text yields null rather than an empty table.
            if (snipIndexedLocations.Count == 0)
            {
                return null;
            }
            var snipRectangles = snipIndexedLocations
                .Select(loc => loc.Rectangle)
                .ToList();
            var snipStrings = snipIndexedLocations
                .Select(loc => loc.Value)
                .ToList();

            List<ITableSeparator> newColumnSeparators = null;
            if (recalculateColumnSeparators)
            {
                var findColumnsForSnips = FindColumnsForSnips(snipRectangles, snipStrings, rectangle.Left, rectangle.Right);
                newColumnSeparators = DetermineNewSeparators(findColumnsForSnips, existingColumnSeparators);
            }
            else
            {
                // With recalculation off, the supplied list is used unchanged and must not be
                // null, since it is filtered below.
                newColumnSeparators = existingColumnSeparators;
            }

            List<ITableSeparator> newRowSeparators = null;
            if (recalculateRowSeparators)
            {
                var findRowsForSnips = FindRowsForSnips(snipRectangles);
                newRowSeparators = DetermineNewSeparators(findRowsForSnips, existingRowSeparators);
            }
            else
            {
                newRowSeparators = existingRowSeparators;
            }

            // Removed separators and ones not strictly inside the rectangle are left out of the
            // grid, but the TableCalculation keeps the full lists so removed marks survive the
            // next call.
            var columnSeparators = newColumnSeparators
                .Where(cs => !cs.Removed && cs.Coord > rectangle.Left && cs.Coord < rectangle.Right)
                .OrderBy(cs => cs.Coord).ToList();
            var rows = newRowSeparators
                .Where(rs => !rs.Removed && rs.Coord > rectangle.Top && rs.Coord < rectangle.Bottom)
                .OrderBy(rs => rs.Coord).ToList();

            var tableCalculation = new TableCalculation()
            {
                Rectangle = rectangle,
                CellRectangles = CreateCellRectangles(columnSeparators, rows, snipRectangles),
                ColumnSeparators = newColumnSeparators,
                RowSeparators = newRowSeparators,
                NumRows = rows.Count + 1,
                NumColumns = columnSeparators.Count + 1
            };

            return tableCalculation;
        }

        /// <summary>
        /// Unions each not yet used interval with every interval it overlaps; the scan restarts at
        /// j = -1 after each absorption because the widened interval may now reach intervals
        /// already passed. Example: (0,10), (20,30) and (9,21) become one interval (0,30), though
        /// the first two do not overlap directly. Output order follows the first member of each
        /// group.
        /// </summary>
        private static List<(double, double)> MergeOverlappingColumns(List<(double, double)> columns)
        {
            var mergedColumns = new List<(double, double)>();
            var alreadyMergedIndexes = new List<int>();
            for(var i = 0; i < columns.Count; i++)
            {
                if (alreadyMergedIndexes.Contains(i)) continue;

                alreadyMergedIndexes.Add(i);
                var expandedStart = columns[i].Item1;
                var expandedEnd = columns[i].Item2;
                for (var j = 0; j < columns.Count; j++)
                {
                    if (i == j || alreadyMergedIndexes.Contains(j)) continue;

                    if (NumberUtils.CoordsOverlap(expandedStart, expandedEnd, columns[j].Item1, columns[j].Item2, 0.001))
                    {
                        expandedStart = Math.Min(expandedStart, columns[j].Item1);
                        expandedEnd = Math.Max(expandedEnd, columns[j].Item2);
                        alreadyMergedIndexes.Add(j);
                        j = -1;
                    }
                }
                mergedColumns.Add((expandedStart, expandedEnd));
            }
            return mergedColumns;
        }

        private static List<(double, double)> FindColumnsForSnips(List<RectangleF> snipRectangles, List<string> snipValues,
            double tableMin, double tableMax)
        {
            var columns = new List<(double min, double max)>();
            var spaceWidths = new List<double>();
            for (var i = 0; i < snipRectangles.Count; i++)
            {
                var rect = snipRectangles[i];
                // Average character width times 0.35 approximates a space; a 40-unit snip reading
                // 1234 gives 10 * 0.35 = 3.5. Math.Max keeps an empty string from dividing by
                // zero.
                var spaceWidth = rect.Width / Math.Max(snipValues[i].Length, 1) * SPACE_WIDTH_FACTOR;
                var foundColumn = false;

                for (var j = 0; j < columns.Count; j++)
                {
                    // A snip joins the first column its padded extent overlaps, padded by the
                    // smaller of its own space width and the column's latest one; the column then
                    // takes on this snip's width.
                    var columnSpaceWidth = Math.Min(spaceWidth, spaceWidths[j]);
                    var columnStart = rect.Left - columnSpaceWidth;
                    var columnEnd = rect.Right + columnSpaceWidth;

                    if (NumberUtils.CoordsOverlap(columnStart, columnEnd, columns[j].min, columns[j].max, 0.001))
                    {
                        columns[j] = (Math.Min(columns[j].min, columnStart), Math.Max(columns[j].max, columnEnd));

                        spaceWidths[j] = spaceWidth;
                        foundColumn = true;
                        break;
                    }
                }
                if (foundColumn == false)
                {
                    var columnStart = rect.Left - spaceWidth;
                    var columnEnd = rect.Right + spaceWidth;
                    columns.Add((columnStart, columnEnd));
                    spaceWidths.Add(spaceWidth);
                }
            }

            // Columns widened later in the loop can come to overlap each other, so a merge pass
            // follows.
            var mergedColumns = MergeOverlappingColumns(columns);

            if (mergedColumns.Count > 0)
            {
                // Sorted by right edge; the rounded difference makes ends less than half a unit
                // apart compare as equal.
                mergedColumns.Sort((a, b) => (int)Math.Round(a.Item2 - b.Item2));
                // The outer columns are stretched to the table edges; with a single column both
                // assignments hit the same entry, giving (tableMin, tableMax).
                mergedColumns[0] = (tableMin, mergedColumns[0].Item2);
                mergedColumns[mergedColumns.Count - 1] = (mergedColumns[mergedColumns.Count - 1].Item1, tableMax);
            }
            return mergedColumns;
        }

        /// <summary>
        /// Each snip joins the first row it overlaps under the MIN_ROW_OVERLAP measure and widens
        /// it, otherwise it starts a new row. Unlike columns there is no merge pass, so rows that
        /// grow into each other stay separate; the result is sorted by bottom edge.
        /// </summary>
        private static List<(double, double)> FindRowsForSnips(List<RectangleF> snipRectangles)
        {
            var rows = new List<(double top, double bottom)>();

            foreach (var rect in snipRectangles)
            {
                var rectTop = rect.Top;
                var rectBottom = rect.Bottom;
                var foundRow = false;

                for (var j = 0; j < rows.Count; j++)
                {
                    if (NumberUtils.CoordsOverlap(rectTop, rectBottom, rows[j].top, rows[j].bottom, MIN_ROW_OVERLAP))
                    {
                        rows[j] = (Math.Min(rows[j].top, rectTop), Math.Max(rows[j].bottom, rectBottom));
                        foundRow = true;
                        break;
                    }
                }
                if (foundRow == false)
                {
                    rows.Add((rectTop, rectBottom));
                }
            }
            rows.Sort((a, b) => (int)Math.Round(a.Item2 - b.Item2));
            return rows;
        }

        /// <summary>
        /// Places one separator at the rounded end of every area except the last. Custom and
        /// removed previous separators are carried over in queue order, each inserted before the
        /// first new separator lying beyond it, so the output is ordered only if the previous list
        /// is sorted by Coord; other previous separators are discarded. Example: areas ending at
        /// 50, 120 and 200 with a removed separator at 51 give [51 removed, 120].
        /// </summary>
        private static List<ITableSeparator> DetermineNewSeparators(List<(double, double)> areas,
            List<ITableSeparator> previousSeparators)
        {
            var newSeparators = new List<ITableSeparator>();
            var inactiveSeparators = new List<ITableSeparator>();
            var previousSeparatorsQueue = new Queue<ITableSeparator>();

            if (previousSeparators != null)
            {
                inactiveSeparators = previousSeparators
                    .Where(cs => cs.Removed)
                    .ToList();

                previousSeparatorsQueue = new Queue<ITableSeparator>(previousSeparators
                    .Where(cs => cs.Custom || cs.Removed));
            }

            for (var i = 0; i < areas.Count - 1; i++)
            {
                // Skip areas whose end lies close to a removed separator
                if (inactiveSeparators.Count > 0 && inactiveSeparators.Min(cs => Math.Abs(areas[i].Item2 - cs.Coord)) < COLUMN_SEPARATOR_MIN_DISTANCE)
                {
                    // A skipped area does not flush the queue; its queued separators are added
                    // with the next area or at the end.
                    continue;
                }

                // Add all previous separators that lie before the end of the current area
                while (previousSeparatorsQueue.Count > 0 && previousSeparatorsQueue.Peek().Coord < areas[i].Item2)
                {
                    newSeparators.Add(previousSeparatorsQueue.Dequeue());
                }

                newSeparators.Add(new TableSeparator(Math.Round(areas[i].Item2, 2), false));
            }

            // Previous separators beyond the last computed one are appended so none are lost.
            if (previousSeparatorsQueue.Count > 0)
            {
                // Add all remaining previous separators
                newSeparators.AddRange(previousSeparatorsQueue);
            }

            return newSeparators;
        }



        /// <summary>
        /// Both separator lists must be sorted ascending, because a snip's column is the number of
        /// leading separators below its center, and likewise for rows.
        /// </summary>
        private static RectangleF[] CreateCellRectangles(List<ITableSeparator> columnSeparators, List<ITableSeparator> rowSeparators, List<RectangleF> indexRectangles)
        {
            var numColumns = (columnSeparators.Count + 1);
            var numRows = (rowSeparators.Count + 1);

            var snipRectangles = new List<RectangleF>[numRows, numColumns];

            foreach (var rect in indexRectangles)
            {
                // Cells are chosen by the snip's center, so a snip straddling a separator lands
                // wholly on the side holding more of its width.
                var center = new PointF(rect.X + (rect.Width / 2), rect.Y + (rect.Height / 2));
                var columnIndex = 0;
                while (columnIndex < columnSeparators.Count && center.X > columnSeparators[columnIndex].Coord)
                {
                    columnIndex += 1;
                }
                var rowIndex = 0;
                while (rowIndex < rowSeparators.Count && center.Y > rowSeparators[rowIndex].Coord)
                {
                    rowIndex += 1;
                }

                if (snipRectangles[rowIndex, columnIndex] == null)
                {
                    snipRectangles[rowIndex, columnIndex] = new List<RectangleF>();
                }
                snipRectangles[rowIndex, columnIndex].Add(rect);
            }

            // If a snip rectangle in cell (rowIndex, columnIndex) crosses the separator to its right
            // and the next cell is empty, it is split up into two rectangles

            for (var rowIndex = 0; rowIndex < numRows; rowIndex++)
            {
                for (var columnIndex = 0; columnIndex < numColumns; columnIndex++)
                {
                    var currentDoesHaveRectangles = (snipRectangles[rowIndex, columnIndex] != null && snipRectangles[rowIndex, columnIndex].Count != 0);
                    // The last column has no right neighbour, so nextIsEmpty is false there and
                    // columnSeparators[columnIndex] is never read past its end.
                    var nextIsEmpty = ((columnIndex + 1 < numColumns) && (snipRectangles[rowIndex, columnIndex + 1] == null || snipRectangles[rowIndex, columnIndex + 1].Count == 0));
                    if (currentDoesHaveRectangles && nextIsEmpty)
                    {
                        for (int j = 0; j < snipRectangles[rowIndex, columnIndex].Count; j++)
                        {
                            var current = snipRectangles[rowIndex, columnIndex][j];
                            // The separator to the right of column c is columnSeparators[c].
                            var nextMin = Convert.ToSingle(columnSeparators[columnIndex].Coord);
                            if (current.Right > nextMin)
                            {
                                // Example: a snip at X 10 with width 50 and a separator at 40
                                // becomes 30 wide here plus a 20-wide rectangle at 40 in the next
                                // cell. That cell is visited next, so a snip spanning several
                                // empty columns is cut at each separator in turn.
                                var newCurrentWidth = nextMin - current.X;
                                var newNext = new RectangleF(nextMin, current.Y, current.Width - newCurrentWidth, current.Height);
                                current.Width = newCurrentWidth;
                                // RectangleF is a struct, so the shortened copy must be written
                                // back into the list.
                                snipRectangles[rowIndex, columnIndex][j] = current;
                                if (snipRectangles[rowIndex, columnIndex + 1] == null)
                                {
                                    snipRectangles[rowIndex, columnIndex + 1] = new List<RectangleF>();
                                }
                                snipRectangles[rowIndex, columnIndex + 1].Add(newNext);
                            }
                        }
                    }
                }
            }

            // Cells are stored column by column: cell (row r, column c) sits at c * numRows + r,
            // so with 3 rows cell (1, 2) is at index 7. Cells without snips keep the default empty
            // rectangle.
            var cellList = new RectangleF[numRows * numColumns];
            for (var rowIndex = 0; rowIndex < numRows; rowIndex++)
            {
                for (var columnIndex = 0; columnIndex < numColumns; columnIndex++)
                {
                    if (snipRectangles[rowIndex, columnIndex] != null)
                    {
                        // A cell's rectangle is the union of its snips' bounds, not the area
                        // between separators.
                        var left = snipRectangles[rowIndex, columnIndex].Min(s => s.Left);
                        var top = snipRectangles[rowIndex, columnIndex].Min(s => s.Top);
                        var right = snipRectangles[rowIndex, columnIndex].Max(s => (s.Left + s.Width));
                        var bottom = snipRectangles[rowIndex, columnIndex].Max(s => (s.Top + s.Height));
                        cellList[(columnIndex * numRows) + rowIndex] = new RectangleF(left, top, right - left, bottom - top);
                    }
                }
            }

            return cellList;
        }
    }
}
