/*
 * Immutable record of one OCR table cell: its zero-based row and column position and spans, its
 * text, three header flags, and a list of location rectangles. Every value is set once in the
 * constructor, and the location list is kept as the same instance that was passed in.
 */
using IxdeLia.Index.Processor.Interfaces;
using System.Collections.Generic;
using System.Drawing;

namespace QualeZo.Models.OCR
{
    public class AzureCell : IAzureCell
    {
        public List<RectangleF> Location { get; }
        public int RowIndex { get; }
        public int RowSpan { get; }
        public int ColumnIndex { get; }
        public int ColumnSpan { get; }
        public string Content { get; }
        public bool IsRowHeader { get; }
        public bool IsColumnHeader { get; }
        public bool IsStubHeader { get; }

        public AzureCell(List<RectangleF> location, int rowIndex, int rowSpan, int columnIndex, int columnSpan, string content, bool isRowHeader, bool isColumnHeader, bool isStubHeader)
        {
            Location = location;
            RowIndex = rowIndex;
            RowSpan = rowSpan;
            ColumnIndex = columnIndex;
            ColumnSpan = columnSpan;
            Content = content;
            IsRowHeader = isRowHeader;
            IsColumnHeader = isColumnHeader;
            IsStubHeader = isStubHeader;
        }
    }
}
