/*
 * Holds one page's table as a flat list of cells and two views over those same cell objects: a
 * list of columns and a list of rows, each a RowOrColumn. Every method that inserts, appends,
 * merges or removes cells ends by calling RefreshColumns and RefreshRows. These give each row and
 * column its list position as its index and point it back to this table. Cell.Row and Cell.Column
 * are used directly as indexes into Rows and Columns, so they must match those positions. Bounds,
 * separators and typed cell lists are read from whatever the lists hold at the time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QualeZo.Utils;

namespace QualeZo.Models {
    public class Table {
        public int PageNumber { get; set; }
        public List<TableCell> Cells { get; private set; } = [];
        public List<RowOrColumn> Rows { get; private set; } = [];
        public List<RowOrColumn> Columns { get; private set; } = [];

        public Table(List<TableCell> cells, int pageNumber) {                    
            PageNumber = pageNumber;
            
            // Columns are built in ascending Column order, with cells sorted top to bottom. Each
            // append renumbers the columns by position, so column keys 0, 2, 5 become indexes 0,
            // 1, 2.
            foreach (var columnCells in cells.GroupBy(c => c.Column).OrderBy(g => g.Key)) {
                var column = new RowOrColumn {
                    Cells = columnCells.OrderBy(c => c.Rectangle.Top).ToList()
                };
                column.SetColumnIndex(columnCells.Key);
                // addToRows is false because the next loop builds the rows from the same cells,
                // and this pass is the only one that fills Cells.
                AppendColumn(column, addToRows: false);
            }

            foreach (var rowCells in cells.GroupBy(c => c.Row).OrderBy(g => g.Key)) {
                var row = new RowOrColumn {
                    Cells = rowCells.OrderBy(c => c.Rectangle.Left).ToList()
                };
                row.SetRowIndex(rowCells.Key);
                // addCells stays false so that cells already added by the column pass are not
                // added to Cells twice.
                AppendRow(row, addCells: false);
            }
        }
        
        /// <summary>
        /// The refresh calls give the empty rows and columns indexes counting up from 0; Cells
        /// stays empty.
        /// </summary>
        public Table(int rowCount, int columnCount, int pageNumber = 0) {
            Rows = Enumerable.Range(0, rowCount).Select(i => new RowOrColumn()).ToList();
            Columns = Enumerable.Range(0, columnCount).Select(i => new RowOrColumn()).ToList();
            RefreshRows();
            RefreshColumns();
            PageNumber = pageNumber;
        }

        private Table() {
        }
        
        /// <summary>
        /// Unmatched columns are each inserted at index 0, so a later unmatched column ends up left
        /// of an earlier one.
        /// </summary>
        public void PrependOrMergeNewColumns(List<RowOrColumn> newColumns) {
            foreach (var newColumn in newColumns) {
                if (TryGetExistingColumnWithSignificantOverlap(newColumn, out var overlappingColumnIndex)) {
                    MergeColumn(newColumn, overlappingColumnIndex);
                }
                else {
                    InsertColumn(newColumn);
                }
            }
        }
        
        /// <summary>
        /// With addToRows, each cell is also placed at insertIndex within the row named by its Row,
        /// and any missing rows are created first.
        /// </summary>
        public void InsertColumn(RowOrColumn column, int insertIndex = 0, bool addToRows = true) {
            Columns.Insert(insertIndex, column);

            if (addToRows) {
                foreach (var cell in column.Cells) {
                    AddNewCellToRows(cell, insertIndex);
                }
            }

            Cells.AddRange(column.Cells);
            RefreshColumns();
            RefreshRows();
        }
        
        public void AppendColumn(RowOrColumn newColumn, bool addToRows = true) {
            InsertColumn(newColumn, Columns.Count, addToRows);   
        }
        
        public void AppendRows(List<RowOrColumn> rows, int[]? columnMapping = null, bool addCells = false) {
            foreach (var row in rows) {
                AppendRow(row, columnMapping, addCells);
            }
        }
        
        /// <summary>
        /// With a mapping, each cell's Column becomes columnMapping[old Column] and the cell is
        /// appended to that column. For example, a mapping {2, 0} sends a cell from column 1 to
        /// column 0. The mapping must have an entry for every old column index that appears.
        /// </summary>
        public void AppendRow(RowOrColumn newRow, int[]? columnMapping = null, bool addCells = false) {
            foreach (var cell in newRow.Cells) {
                if (columnMapping != null) {
                    var mappedColumnIndex = columnMapping[cell.Column];
                    cell.Column = mappedColumnIndex;
                    Columns[mappedColumnIndex].Cells.Add(cell);
                }
            }
            
            Rows.Add(newRow);
            // Cells only grows when addCells is true, which is not the default here or in
            // AppendRows.
            if (addCells) {
                Cells.AddRange(newRow.Cells);
            }
            RefreshColumns();
            RefreshRows();
        }

        public void RemoveRow(int index) {
            foreach (var cell in Rows[index].Cells) {
                Columns[cell.Column].Cells.Remove(cell);
                Cells.Remove(cell);
            }
            
            // Columns that the removal left with no cells are dropped before the row itself goes,
            // and the renumbering that follows closes the gaps.
            Columns = Columns.Where(column => column.Cells.Count > 0).ToList();
            Rows.RemoveAt(index);
            RefreshColumns();
            RefreshRows();
        }
        
        public void RemoveColumn(int index) {
            foreach (var cell in Columns[index].Cells) {
                Rows[cell.Row].Cells.Remove(cell);
                Cells.Remove(cell);
            }
            
            Rows = Rows.Where(row => row.Cells.Count > 0).ToList();
            Columns.RemoveAt(index);
            RefreshColumns();
            RefreshRows();
        }
        
        /// <summary>
        /// Only rows whose index differs from their position get SetRowIndex, but every row gets
        /// SetTable, which includes blank rows added by AddNewCellToRows.
        /// </summary>
        private void RefreshRows() {
            for (var i = 0; i < Rows.Count; i++) {
                if (Rows[i].Index != i) {
                    Rows[i].SetRowIndex(i);
                }
                
                Rows[i].SetTable(this);
            }
        }
        
        private void RefreshColumns() {
            for (var i = 0; i < Columns.Count; i++) {
                if (Columns[i].Index != i) {
                    Columns[i].SetColumnIndex(i);
                }
                
                Columns[i].SetTable(this);
            }
        }

        public RectangleF GetDataBounds() {
            return RectangleFUtils.Union(Cells);
        }
        
        public RectangleF GetDataWithHeaderBounds() {
            var bounds = GetDataBounds();
            var headerBounds = GetHeaderBounds();
            return headerBounds is null ? bounds : RectangleFExtensions.Union(bounds, headerBounds.Value);
        }

        public RectangleF? GetHeaderBounds() {
            var labelRectangles = Columns
                .Select(x => x.LabelRectangle)
                .Where(x => x != default)
                .ToList();

            if (!labelRectangles.Any()) {
                return null;
            }

            return RectangleFUtils.Union(labelRectangles);
        }
        
        /// <summary>
        /// Extends the data bounds left to the smallest row-label X and up to the smallest
        /// column-label Y, while the right and bottom edges stay at the data edges. Labels equal to
        /// default count as float.MaxValue, so they never win the minimum. Min throws on an empty
        /// sequence, so Rows and Columns must not be empty.
        /// </summary>
        public RectangleF GetFullBounds()
        {
            var dataBounds = GetDataBounds();
            
            var minX = Math.Min(dataBounds.X, Rows.Min(row =>
                row.LabelRectangle == default ? float.MaxValue : row.LabelRectangle.X));

            var minY = Math.Min(dataBounds.Y, Columns.Min(col =>
                col.LabelRectangle == default ? float.MaxValue : col.LabelRectangle.Y));
            
            return new RectangleF(minX, minY, dataBounds.Right - minX, dataBounds.Bottom - minY);
        }
        
        public List<List<TableCell>> GetColumnCells() {
            return GetRowOrColumnCells(Columns);
        }

        /// <summary>
        /// First throws for a column with no cells.
        /// </summary>
        public List<List<TableCell<T>>> GetColumnCells<T>() {
            return GetColumnCells()
                .Where(column => column.First() is TableCell<T>)
                .ToList()
                .CastNested<TableCell, TableCell<T>>();
        }
        
        public List<List<AmountCell>> GetAmountColumnCells() {
            return GetColumnCells()
                .Where(column => column.FirstOrDefault() is AmountCell)
                .ToList()
                .CastNested<TableCell, AmountCell>();
        }
        
        public List<List<TableCell>> GetRowCells() {
            return GetRowOrColumnCells(Rows);
        }
        
        /// <summary>
        /// Every row is kept and only its non-amount cells are removed, so list positions still
        /// match row indexes.
        /// </summary>
        public List<List<AmountCell>> GetAmountRowCells() {
            return GetRowCells()
                .Select(row => row.Where(cell => cell is AmountCell).ToList())
                .ToList()
                .CastNested<TableCell, AmountCell>();
        }

        private List<List<TableCell>> GetRowOrColumnCells(List<RowOrColumn> rowOrColumn) {
            return rowOrColumn.Select(row => row.Cells).ToList();
        }
        
        /// <summary>
        /// Returns null when col is out of range or row is not below that column's cell count.
        /// Otherwise it returns the first cell in the column whose Row equals row, or null if there
        /// is none.
        /// </summary>
        public TableCell? TryGetCellAt(int col, int row) {
            if (HasCell(col, row)) {
                return Columns[col].Cells.FirstOrDefault(cell => cell.Row == row);
            }
            
            return null;
        }

        public AmountCell? TryGetAmountCellAt(int col, int row) {
            return TryGetCellAt(col, row) as AmountCell;
        }

        private bool HasCell(int col, int row) {
            var result = col >= 0 && row >= 0 && col < Columns.Count && row < Columns[col].Cells.Count;
            return result;
        }

        /// <summary>
        /// Gives each row's bottom edge, last row first, without the last row's bottom: bottoms 10,
        /// 20, 30 give 20, 10. Column separators do the same with right edges.
        /// </summary>
        public List<double> GetRowSeparators() {
            return Rows.Select(row => (double)row.GetRectangle().Bottom).Reverse().Skip(1).ToList();
        }
        
        public List<double> GetColumnSeparators() {
            return Columns.Select(column => (double)column.GetRectangle().Right).Reverse().Skip(1).ToList();
        }

        /// <summary>
        /// Each cell goes in front of the first cell in the target column whose top is not above
        /// its own. For example, tops 10, 30, 50 and a new top of 35 give position 2. In its row,
        /// the cell goes at the target column's index.
        /// </summary>
        private void MergeColumn(RowOrColumn column, int mergeToColumnIndex) {
            var mergeToColumn = Columns[mergeToColumnIndex];
            foreach (var cell in column.Cells) {
                var row = 0;

                while (row < mergeToColumn.Cells.Count && mergeToColumn.Cells[row].Rectangle.Top < cell.Rectangle.Top) {
                    row++;
                }
                
                mergeToColumn.AddCell(row, cell);
                AddNewCellToRows(cell, mergeToColumnIndex);
            }
            
            Cells.AddRange(column.Cells);
            RefreshColumns();
            RefreshRows();
        }
        
        /// <summary>
        /// Pads Rows with empty rows so that cell.Row is a valid index: with 3 rows and cell.Row 5,
        /// three rows are added. Both callers refresh afterwards, which gives the new rows their
        /// index and table.
        /// </summary>
        private void AddNewCellToRows(TableCell cell, int columnIndex) {
            if (cell.Row >= Rows.Count) {
                var newRows = Enumerable.Range(0, cell.Row - Rows.Count + 1).Select(i => new RowOrColumn()).ToList();
                Rows.AddRange(newRows);
            }
            
            Rows[cell.Row].AddCell(columnIndex, cell);
        }
        
        /// <summary>
        /// Compares only the new column's center against each column's left and right edges, with
        /// strict bounds, and the first match in list order wins. For example, a new column
        /// spanning 100 to 140 has center 120, which falls inside an existing column spanning 110
        /// to 200.
        /// </summary>
        private bool TryGetExistingColumnWithSignificantOverlap(RowOrColumn newColumn, out int overlappingColumnIndex) {
            var newColumnCenterX = newColumn.GetRectangle().GetCenter().X;

            for (var index = 0; index < Columns.Count; index++) {
                var existingColumnRectangle = Columns[index].GetRectangle();
                if (existingColumnRectangle.Left < newColumnCenterX && newColumnCenterX < existingColumnRectangle.Right) {
                    overlappingColumnIndex = index;
                    return true;
                }
            }

            overlappingColumnIndex = -1;
            return false;
        }
    }
}
