/*
 * Read-only OCR table with its page, location rectangles and cells, and with row and column counts
 * worked out from the cells.
 */
using IxdeLia.Index.Processor.Interfaces;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.Models.OCR
{
    public class AzureTable : IAzureTable
    {
        public int PageNumber { get; }
        public int NumberOfColumns { get; }
        public int NumberOfRows { get; }
        public List<RectangleF> Locations { get; }
        public List<IAzureCell> Cells { get; }

        public AzureTable(int pageNumber, List<RectangleF> locations, List<IAzureCell> cells)
        {
            PageNumber = pageNumber;
            // Each count is the largest zero-based index plus one, so column indexes 0 to 3 give
            // 4; spans are ignored. An empty cell list makes Max throw InvalidOperationException.
            NumberOfColumns = cells.Max(c => c.ColumnIndex) + 1;
            NumberOfRows = cells.Max(c => c.RowIndex) + 1;
            Locations = locations;
            Cells = cells;
        }
    }
}
