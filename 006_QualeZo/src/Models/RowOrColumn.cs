/*
 * Holds one row or column of a table: its index, its cells, and an optional label with the label's
 * rectangle. The index and table setters push the value onto every cell held, so the cells agree
 * with their container after reordering. Rectangles are derived from the cells and can be widened
 * by the label. Copies clone each cell according to its type. DivideColumnCellsIntoRows rebuilds a
 * column's cells as one merged cell per band between divider positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QualeZo.Indexes;
using QualeZo.Utils;

namespace QualeZo.Models
{
    public class RowOrColumn
    {
        /// <summary>
        /// Row index when used as a row, or column index when used as a column
        /// </summary>
        public int Index { get; private set; }
        public List<TableCell> Cells { get; set; } = new List<TableCell>();
        public string Label { get; set; }
        public RectangleF LabelRectangle { get; set; }

        /// <summary>
        /// Inserts at the given position, or appends when the position is at or past the end. The
        /// index must not be negative, because List.Insert throws for negative positions.
        /// </summary>
        public void AddCell(int index, TableCell cell)
        {
            if (index < Cells.Count)
            {
                Cells.Insert(index, cell);
            }
            else
            {
                Cells.Add(cell);
            }
        }

        /// <summary>
        /// Filters by runtime type and keeps the original cell order.
        /// </summary>
        public IEnumerable<T> GetCells<T>()
        {
            return Cells.Where(cell => cell is T).Cast<T>();
        }

        /// <summary>
        /// Unions the rectangles of the cells in this header, if cells exist. Otherwise, returns an
        /// empty rectangle.
        /// </summary>
        public RectangleF GetDataRectangle()
        {
            if (Cells.Count == 0)
            {
                return new RectangleF();
            }

            return RectangleFUtils.Union(Cells.Select(cell => cell.Rectangle).ToList());
        }

        /// <summary>
        /// Unions the data cell rectangles with the rectangle for the header label henceforth allowing for a row to
        /// include its label.
        /// </summary>
        /// <returns>RectangleF</returns>
        public RectangleF GetRectangle()
        {
            var dataRectangle = GetDataRectangle();
            // An empty data rectangle returns empty even when a label rectangle exists, so a label
            // without cells never yields a rectangle.
            if (dataRectangle == new RectangleF())
            {
                return new RectangleF();
            }
            if (LabelRectangle == new RectangleF())
            {
                return dataRectangle;
            }

            return dataRectangle.Union(LabelRectangle);
        }

        /// <summary>
        /// Overwrites Column on every held cell. SetRowIndex does the same for Row.
        /// </summary>
        public void SetColumnIndex(int i)
        {
            Index = i;

            foreach (var cell in Cells)
            {
                cell.Column = i;
            }
        }

        public void SetRowIndex(int i)
        {
            Index = i;

            foreach (TableCell cell in Cells)
            {
                cell.Row = i;
            }
        }

        public void SetTable(Table table)
        {
            foreach (var cell in Cells)
            {
                cell.Table = table;
            }
        }

        public RowOrColumn Copy(bool copyCells = true)
        {
            var copy = new RowOrColumn
            {
                Index = Index,
                Label = Label,
                LabelRectangle = LabelRectangle
            };

            // Without cells, the copy keeps the empty list from the property initializer, not the
            // source's list.
            if(copyCells)
            {
                copy.Cells = CopyCells();
            }

            return copy;
        }

        public List<TableCell> CopyCells()
        {
            var copyCells = new List<TableCell>();
            foreach (var cell in Cells)
            {
                // Only string cells and amount cells can be copied. Any other cell type aborts the
                // whole copy with InvalidOperationException.
                switch (cell)
                {
                    case TableCell<string> stringTableCell:
                        copyCells.Add(stringTableCell.Copy());
                        break;
                    case AmountCell amountCell:
                        copyCells.Add(amountCell.Copy());
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected cell type.");
                }
            }

            return copyCells;
        }

        /// <summary>
        /// Divider j opens row j. A cell joins row j when CoordsOverlap, called with factor 0.8,
        /// reports overlap between the cell's top and bottom and the band from divider j to divider
        /// j+1. For the last divider, the cell joins when its vertical middle lies past that
        /// divider: with dividers {10, 50, 90}, a cell spanning 95 to 105 has middle 100 &gt; 90
        /// and lands in row 2 if no earlier band matched. Each cell goes only to the first band
        /// that matches.
        /// </summary>
        public void DivideColumnCellsIntoRows<T>(List<double> rowDividers)
        {
            // Creates one placeholder cell per divider, with Row set to the divider's position in
            // the list.
            var rowCells = new List<TableCell>();
            for (int i = 0; i < rowDividers.Count; i++)
            {
                var cell = new TableCell<T>
                {
                    Row = i
                };

                rowCells.Add(cell);
            }

            foreach (TableCell cell in Cells)
            {
                // A cell of another type throws here. Cells has not been replaced yet at this
                // point, so the original list is left intact.
                var columnCell = cell as TableCell<T> ?? throw new ArgumentException($"cell is not of type {typeof(TableCell<T>)}");

                for (int j = 0; j < rowDividers.Count; j++)
                {
                    double rowDivider = rowDividers[j];
                    if (j == rowDividers.Count - 1)
                    {
                        if (columnCell.Rectangle.MiddleY() > rowDivider)
                        {
                            var previousRowCell = rowCells[j] as TableCell<T>;
                            previousRowCell.AddData(columnCell.GetData());
                        }

                        break;
                    }

                    double nextRowDivider = rowDividers[j + 1];

                    if (NumberUtils.CoordsOverlap(columnCell.Rectangle.Top, columnCell.Rectangle.Bottom, rowDivider, nextRowDivider, 0.8f))
                    {
                        var previousRowCell = rowCells[j] as TableCell<T>;
                        previousRowCell.AddData(columnCell.GetData());
                        break;
                    }
                }
            }

            // Placeholders that still report IsEmpty are dropped, so the remaining Row values can
            // skip numbers.
            Cells = rowCells.Where(cell => !cell.IsEmpty).ToList();
        }
    }
}
