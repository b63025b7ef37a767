/*
 * Read-only table on one page, with its grid dimensions, bounding rectangles and cells.
 */
using System.Collections.Generic;
using System.Drawing;

namespace IxdeLia.Index.Processor.Interfaces
{
    public interface IAzureTable
    {
        int PageNumber { get; }
        int NumberOfColumns { get; }
        int NumberOfRows { get; }
        List<RectangleF> Locations { get; }
        List<IAzureCell> Cells { get; }
    }
}
