using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.TableAnalysis;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.Services.Columns
{
    /// <summary>
    /// Groups detected amounts into columns by their right edge, merges overlapping columns and
    /// numbers rows across the whole table.
    /// </summary>
    public class ColumnAnalysisService : IColumnAnalysisService
    {
        const int MIN_AMOUNTS_IN_COLUMN = 1;
        const int COLUMN_X_ALLOWANCE = 6;
        const float ROW_Y_INTERVAL = 8;
        const float MAX_COLUMN_X_OVERLAP_FRACTION = 0.5f;

        /// <summary>
        /// This identifies which amount indices in the table are in the same column
        /// (having "same" means having a right-hand side within a range defined by <see cref="COLUMN_X_ALLOWANCE"/>).
        /// Columns with fewer than <see cref="MIN_AMOUNTS_IN_COLUMN"/> amounts
        /// are disregarded.
        /// Furthermore columns that overlap other columns are merged into them.
        /// <para/>
        /// Each column is ordered by vertical position on the page from top to bottom.
        /// <para/>
        /// After that, each column is enhanced with <see cref="Row"/> indexes.
        /// These are created by making an imaginary horizontal line at the vertical center of the cell.
        /// Then all these lines, for all columns of the table, are ordered from high on the page to
        /// low on the page and assigned consecutive row numbers.
        /// </summary>
        /// <param name="amountIndexByPage">All the detected amounts</param>
        /// <param name="tableIndices">Identified instances of a table</param>
        public List<List<AmountCell>> FindColumns(IndexForPage<decimal> amountIndexByPage,
            IndexForPage<string> stringIndexByPage, List<int> tableIndices)
        {
            var columns = FindColumnsInTable(amountIndexByPage, tableIndices);

            // Merging happens before the size filter so that small fragments can join a larger
            // column before being counted.
            var sortedColumns = MergeOverlappingColumns(columns)
                .Where(c => c.Count >= MIN_AMOUNTS_IN_COLUMN)
                .Select(column => column.OrderBy(cell => cell.Rectangle.Top).ToList())
                .ToList();

            AddRowsToTableCells(sortedColumns);

            return sortedColumns;
        }

        /// <summary>
        /// This identifies which amount indices in the table are in the same column
        /// (having "same" means having a right-hand side within a range defined by <see cref="COLUMN_X_ALLOWANCE"/>).
        /// <para/>
        /// All numbers are inserted into <see cref="AmountCell"/> objects, since these
        /// will eventually have row- and column indexes.
        /// </summary>
        /// <param name="amountIndexByPage">All the detected amounts</param>
        /// <param name="indices">Identified instances of a table</param>
        public List<List<AmountCell>> FindColumnsInTable(IndexForPage<decimal> amountIndexByPage,
            List<int> indices)
        {
            // By x position of the right of the cell that contains the value.
            var columns = new Dictionary<int, List<(int, AmountCell)>>();
            foreach (int amountIndex in indices)
            {
                // The right edge is rounded to whole units; for example 120.4 and 125.6 round to
                // 120 and 126, which are within the 6 allowance of each other.
                int xCoord = (int)Math.Round(amountIndexByPage.IndexedLocations[amountIndex].Right);
                var value = new AmountCell { Data = amountIndexByPage.GetIndexValue(amountIndex) };

                bool foundColumn = false;
                foreach (KeyValuePair<int, List<(int, AmountCell)>> pair in columns)
                {
                    // A cell joins the first column holding any cell within the allowance, so a
                    // column can drift across x as cells chain onto it; the order of indices
                    // decides which column wins when two match.
                    if (pair.Value.Any(cs => cs.Item1.InRangeOf(xCoord, COLUMN_X_ALLOWANCE)))
                    {
                        pair.Value.Add((xCoord, value));
                        foundColumn = true;
                        break;
                    }
                }

                if (!foundColumn)
                {
                    // The key is the x of the first cell, and only new columns add keys, so a
                    // column whose key another column already uses would throw; that cannot happen
                    // because a matching x would have joined that column.
                    columns.Add(xCoord, new List<(int, AmountCell)> { (xCoord, value) });
                }
            }
            return columns.Values.Select(column => column.Select(pair => pair.Item2).ToList()).ToList();
        }

        /// <summary>
        /// Combines columns that are overlapping vertically and horizontally. Columns are visited
        /// from top to bottom and a column is absorbed by the first earlier column it overlaps.
        /// It's done in a single pass for simplicity's sake. Multiple passes achieve recursive
        /// merging.
        /// <para/>
        /// The current implementation treats columns as a blob.
        /// </summary>
        private List<List<AmountCell>> MergeOverlappingColumns(List<List<AmountCell>> columns)
        {
            List<BoundedCells> sortedColumns = new();

            // Make bounding boxes for the columns and sort by top. 
            // This means we don't need to compare all columns with all columns.
            foreach (BoundedCells column in CalculateBoundingRectanglesAndSortByTop(columns))
            {
                var boundingRectangleA = column.BoundingRectangle;
                bool mergedWithColumn = false;
                // Loop until a column is found that overlaps the current column.
                for (int i = 0; i < sortedColumns.Count; i++)
                {
                    var targetColumn = sortedColumns[i];
                    var boundingRectangleB = targetColumn.BoundingRectangle;
                    bool xOverlap = NumberUtils.CoordsOverlap(
                        boundingRectangleA.Left, boundingRectangleA.Right,
                        boundingRectangleB.Left, boundingRectangleB.Right,
                        MAX_COLUMN_X_OVERLAP_FRACTION);

                    // Columns count as vertically overlapping when their gap is at most 8 units,
                    // so stacked blocks separated by one blank line still merge.
                    bool yOverlap = YDistanceBetweenRectangles(boundingRectangleA, boundingRectangleB) <= ROW_Y_INTERVAL;

                    // Only earlier, higher columns can absorb the current one; a column that would
                    // bridge two already-kept columns joins only the first and leaves them
                    // separate.
                    if (xOverlap && yOverlap)
                    {
                        // Merge the column into the other one.
                        targetColumn.Cells.AddRange(column.Cells);

                        // Update the bounding box in the receiving column.
                        targetColumn.BoundingRectangle = RectangleFUtils.Union(targetColumn.Cells.Select(c => c.Rectangle));

                        mergedWithColumn = true;
                        break;
                    }
                }
                if (!mergedWithColumn)
                {
                    sortedColumns.Add(column);
                }
            }

            // The data is now moved around, to adapt to the new structure. 
            // The data consists of:
            // - Each column, sorted by position from left to right.
            // - Each value, in the column with its index.
            List<List<AmountCell>> newCellsByColumn = new();
            int columnCounter = 0;
            // Column indexes are assigned left to right by the right edge of each merged bounding
            // box, starting at 0.
            foreach (BoundedCells column in sortedColumns.OrderBy(c => c.BoundingRectangle.Right))
            {
                List<AmountCell> columnCells = new();
                // Add the index to the cells.
                foreach (var cell in column.Cells)
                {
                    cell.Column = columnCounter;
                    columnCells.Add(cell);
                }
                newCellsByColumn.Add(columnCells);
                columnCounter++;
            }
            return newCellsByColumn;
        }

        /// <summary>
        /// This method works from left to right. On each x value, the virtual y intervals are 
        /// divided into centers. From high on the page to low on the page, each center is
        /// considered a new row. These are also remembered on a per-column basis.
        /// <para/>
        /// This approach, where a center of an uninterrupted y interval is used as a row definition
        /// for the entire column is problematic, because a cell could be hanging diagonally across
        /// multiple rows.
        /// </summary>
        private void AddRowsToTableCells(List<List<AmountCell>> sortedColumns)
        {
            var rowNumbers = new List<(int, List<AmountCell>)>();

            foreach (List<AmountCell> column in sortedColumns)
            {
                foreach (var cell in column)
                {
                    int topCoordinate = (int)Math.Round(cell.Rectangle.Top);
                    int bottomCoordinate = (int)Math.Round(cell.Rectangle.Bottom);
                    // Integer division floors the centre; for example top 10 and bottom 21 give
                    // 15.
                    int centerCoordinate = (topCoordinate + bottomCoordinate) / 2;

                    // Loop through all new centers to find which row this belongs to.
                    bool foundRow = false;
                    foreach ((int mid, List<AmountCell> rowCellValues) in rowNumbers)
                    {
                        // A cell joins the first existing row whose centre line lies within its
                        // rounded top and bottom, so a tall cell joins whichever row was created
                        // first, not the nearest one.
                        if (mid >= topCoordinate && mid <= bottomCoordinate)
                        {
                            rowCellValues.Add(cell);
                            foundRow = true;
                            break;
                        }
                    }
                    if (!foundRow)
                    {
                        rowNumbers.Add((centerCoordinate, new List<AmountCell> { cell }));
                    }
                }
            }

            // Set row indexes on the cells, ordered from top to bottom.
            int rowCounter = 0;
            // Row numbers follow the centre lines from top to bottom, starting at 0, regardless of
            // column order.
            foreach ((int _, List<AmountCell> column) in rowNumbers.OrderBy(r => r.Item1))
            {
                foreach (var cell in column)
                {
                    cell.Row = rowCounter;
                }
                rowCounter++;
            }
        }

        /// <summary>
        /// <paramref name="cellsByColumn"/> is used to create columns with a bounding rectangle around all
        /// the cells.
        /// A list is created of <see cref="BoundedCells"/> and the list is sorted by <see cref="RectangleF.Top"/>,
        /// so that the first item is the highest column on the page and the last of them is lowest on the page.
        /// </summary>
        private List<BoundedCells> CalculateBoundingRectanglesAndSortByTop(List<List<AmountCell>> cellsByColumn)
        {
            var boundedColumns = new List<BoundedCells>();
            foreach (List<AmountCell> column in cellsByColumn)
            {
                var boundedColumn = new BoundedCells()
                {
                    BoundingRectangle = RectangleFUtils.Union(column.Select(x => x.Rectangle)),
                    Cells = column
                };
                boundedColumns.Add(boundedColumn);
            }
            return boundedColumns.OrderBy(c => c.BoundingRectangle.Top).ToList();
        }

        /// <summary>
        /// Returns the vertical distance between <paramref name="r1"/> and <paramref name="r2"/>,
        /// or zero if they overlap vertically.
        /// </summary>
        private float YDistanceBetweenRectangles(RectangleF r1, RectangleF r2)
        {
            // Both gaps are checked because either rectangle can be above; touching or overlapping
            // ranges give 0.
            if (r1.Top > r2.Bottom)
            {
                return r1.Top - r2.Bottom;
            }
            else if (r2.Top > r1.Bottom)
            {
                return r2.Top - r1.Bottom;
            }
            else
            {
                return 0.0f;
            }
        }
    }
}
