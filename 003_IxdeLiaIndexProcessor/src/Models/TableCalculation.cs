/*
 * Holds the result of a table layout: the table's rectangle, per-cell rectangles, column and row
 * separators, and the row and column counts.
 */
using System.Collections.Generic;
using System.Drawing;
using IxdeLia.Index.Processor.Interfaces;

namespace IxdeLia.Index.Processor.Models
{
    public class TableCalculation
    {
        public RectangleF Rectangle { get; set; }
        public RectangleF[] CellRectangles { get; set; }
        public List<ITableSeparator> ColumnSeparators { get; set; }
        
        public List<ITableSeparator> RowSeparators { get; set; }
        
        public int NumRows { get; set; }
        
        public int NumColumns { get; set; }
        
    }
}
