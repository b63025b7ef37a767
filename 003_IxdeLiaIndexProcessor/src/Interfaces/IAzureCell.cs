/*
 * Read-only view of one table cell: its rectangles, its grid position and spans, its text, and its
 * header flags.
 */
using System.Collections.Generic;
using System.Drawing;

namespace IxdeLia.Index.Processor.Interfaces
{
    public interface IAzureCell
    {
        List<RectangleF> Location { get; }
        int RowIndex { get; }
        int RowSpan { get; }
        int ColumnIndex { get; }
        int ColumnSpan { get; }
        string Content { get; }
        bool IsRowHeader { get; }
        bool IsColumnHeader { get; }
        bool IsStubHeader { get; }
    }
}
