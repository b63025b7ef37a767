using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.Services.Columns
{
    /// <summary>
    /// Splits text within a rectangle into columns by finding x positions that separate clusters of
    /// text.
    /// </summary>
    public static class ColumnDetectionService
    {
        const double SPACE_WIDTH_FACTOR = 0.35;
        const float INDEX_PADDING = 1.0f;

        public static List<RowOrColumn> FindColumns(IndexForPage<string> stringIndexCurrentPage, RectangleF detectionBoundsTL)
        {
            List<int> relevantIndexPositions = IndexUtils.GetIndexedLocationsIntersectingBounds(detectionBoundsTL, stringIndexCurrentPage, INDEX_PADDING);

            if (relevantIndexPositions.Count == 0)
            {
                return new List<RowOrColumn>();
            }

            // Get x coordinates for dividers between columns.
            List<double> columnXPositions = FindColumnDividers(stringIndexCurrentPage, detectionBoundsTL);

            List<RowOrColumn> columns = new();
            // N dividers give N+1 columns; a cell goes to the first column whose divider lies
            // right of the cell's right edge, otherwise to the last.
            for (int i = 0; i < columnXPositions.Count + 1; i++)
            {
                columns.Add(new RowOrColumn());
            }

            foreach (int columnValueIndex in relevantIndexPositions)
            {
                // If the value was identified as table value in a diagonal line, it should
                // be ignored.
                if (stringIndexCurrentPage.NotInMainOrientation != null &&
                    stringIndexCurrentPage.NotInMainOrientation.Contains(stringIndexCurrentPage.IndexedLocations[columnValueIndex]))
                {
                    continue;
                }

                var valueInColumn = new TableCell<string>();
                var indexValue = stringIndexCurrentPage.GetIndexValue(columnValueIndex);
                valueInColumn.AddData(indexValue);

                // Add value to correct column based on x position.
                bool added = false;
                for (int j = 0; j < columnXPositions.Count; j++)
                {
                    if (indexValue.Rectangle.Right < columnXPositions[j])
                    {
                        columns[j].Cells.Add(valueInColumn);
                        added = true;
                        break;
                    }
                }
                if (!added)
                {
                    columns[columns.Count - 1].Cells.Add(valueInColumn);
                }
            }
            // Remove empty columns. 
            // These can sometimes be created by choosing x positions below the left coordinate.
            for (int i = columns.Count - 1; i >= 0; i--)
            {
                if (columns[i].Cells.Count == 0)
                {
                    columns.RemoveAt(i);
                }
            }
            return columns;
        }

        public static List<double> FindColumnDividers(IndexForPage<string> stringIndexCurrentPage, 
            RectangleF detectionBoundsTL)
        {
            List<int> relevantIndexPositions = IndexUtils.GetIndexedLocationsIntersectingBounds(
                detectionBoundsTL, stringIndexCurrentPage, INDEX_PADDING);

            if (relevantIndexPositions.Count == 0)
            {
                return new List<double>();
            }

            List<(double, double)> columns = FindColumnsForIndexes(relevantIndexPositions, 
                stringIndexCurrentPage, detectionBoundsTL.Left, detectionBoundsTL.Right);

            return GetColumnPositions(columns);
        }

        /// <summary>
        /// Iterate before setting xCoordinates so that each x-coordinate is between two elements in the array.
        /// </summary>
        private static List<double> GetColumnPositions(List<(double, double)> columns)
        {
            List<double> xCoordinates = new();
            // Takes the right edge of every column except the last, so a single column gives no
            // dividers.
            for (int i = 0; i < columns.Count - 1; i++)
            {
                xCoordinates.Add(Math.Round(columns[i].Item2, 2));
            }
            return xCoordinates;
        }

        /// <summary>
        /// Iterates over relevant index positions to find values in the same column,
        /// which are calculated based on x coordinates.
        /// - A single character might be detected as more fragmented in some indexes relative to others.
        ///   Therefore a spread is calculated per index value based on its width and its length.
        /// - If the coordinates of the index and the column overlap, they are merged. This
        ///   closes gaps in case columns intertwine.
        /// </summary>
        /// <param name="tableMin">The minimum x value of the borders (left)</param>
        /// <param name="tableMax">The maximum x value of the borders (right)</param>
        private static List<(double, double)> FindColumnsForIndexes(List<int> relevantIndexPositions,
            IndexForPage<string> indexesForPage, double tableMin, double tableMax)
        {
            List<(double, double)> columns = new();
            List<double> columnSpreads = new();
            foreach (int index in relevantIndexPositions)
            {
                var indexedLocation = indexesForPage.IndexedLocations[index].ToRectangleF();
                // The spread is a fraction of the average character width; for example 40 units
                // for 8 characters gives 5 × 0.35 = 1.75. Max with 1 avoids division by zero for
                // an empty value.
                double spread = (indexedLocation.Width / Math.Max(indexesForPage.Values[index].Length, 1))
                            * SPACE_WIDTH_FACTOR;

                bool added = false;
                for (int j = 0; j < columns.Count; j++)
                {
                    // Only enlarge as needed so that too wide columns are minimized.
                    double preceedingSpread = Math.Min(spread, columnSpreads[j]);
                    double xl = indexedLocation.Left - preceedingSpread;
                    double xr = indexedLocation.Right + preceedingSpread;
                    // Merge columns with the current one, if they are within the same range
                    if (NumberUtils.CoordsOverlap(xl, xr, columns[j].Item1, columns[j].Item2, 0.001))
                    {
                        // Here we look beyond the internal borders and beyond the external borders of the
                        // tables, to merge with what we think is the column. It could very well be, that
                        // the minimal value is the same, but the maximum value is different, or vice versa.
                        columns[j] = (Math.Min(columns[j].Item1, xl), Math.Max(columns[j].Item2, xr));
                        // The column keeps the spread of its most recent cell, not the smallest or
                        // largest seen.
                        columnSpreads[j] = spread;
                        added = true;
                        break;
                    }
                }
                if (!added)
                {
                    double xl = indexedLocation.Left - spread;
                    double xr = indexedLocation.Right + spread;
                    columns.Add((xl, xr));
                    columnSpreads.Add(spread);
                }
            }

            // Sometimes two borders are on top of each other, sometimes they are completely detatched. 
            // This merges columns that are overlapping.
            var mergedColumns = MergeOverlappingColumns(columns);

            // Sort overlapped columns by x coordinates.
            if (mergedColumns.Count > 0)
            {
                // The comparison rounds the difference to whole units, so right edges within half
                // a unit compare as equal and keep no defined order.
                mergedColumns.Sort((a, b) => (int)Math.Round(a.Item2 - b.Item2));

                // Extend outer borders to full width of the table.
                mergedColumns[0] = (tableMin, mergedColumns[0].Item2);
                mergedColumns[mergedColumns.Count - 1] = (mergedColumns[mergedColumns.Count - 1].Item1, tableMax);
            }
            return mergedColumns;
        }

        private static List<(double, double)> MergeOverlappingColumns(List<(double, double)> columns)
        {
            List<(double, double)> mergedColumns = new();
            List<int> overlapRecognitionPool = new();
            for (int left = 0; left < columns.Count; left++)
            {
                // A column already absorbed into an earlier group is skipped, so each input
                // appears in exactly one merged range.
                if (!overlapRecognitionPool.Contains(left))
                {
                    overlapRecognitionPool.Add(left);
                    double l = columns[left].Item1;
                    double r = columns[left].Item2;
                    // Passes over the others, compared with the range as it grows; the scan restarts
                    // whenever the range grows, so a column tested earlier is checked again.
                    for (int right = 0; right < columns.Count; right++)
                    {
                        // Skip self, if not overlapping with the item on the left.
                        if (left == right ||
                            overlapRecognitionPool.Contains(right) ||
                            !NumberUtils.CoordsOverlap(l, r, columns[right].Item1, columns[right].Item2, 0.001))
                        {
                            continue;
                        }

                        l = Math.Min(l, columns[right].Item1);
                        r = Math.Max(r, columns[right].Item2);
                        overlapRecognitionPool.Add(right);
                        right = -1;
                    }
                    mergedColumns.Add((l, r));
                }
            }
            return mergedColumns;
        }
    }
}
