/*
 * Converts each table in an analysis result into an AzureResultTableSnip keyed by its label. For
 * every table, the first bounding region gives the page and a page-relative box, and the cells
 * fill a string grid. The cell rectangles then yield a header line plus column and row separator
 * coordinates. The header line is computed before the row separators because separators not below
 * it are dropped. Labels are numbered consecutively from namingNumberOffset + 1 through the naming
 * pattern.
 */
using Azure.AI.FormRecognizer.DocumentAnalysis;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models.Snips;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AzureDocumentTable = Azure.AI.FormRecognizer.DocumentAnalysis.DocumentTable;
using Document = QualeZo.Models.Document;
using QualeZo.Utils;

namespace QualeZo.Services.AzureTools
{
    internal class AzureTableConverter
    {
        private const string DEFAULT_NAMING_PATTERN = "Table {0}";
        /// <summary>
        /// This shifts numbering so labels continue after earlier tables: an offset of 2 makes the
        /// first table "Table 3" with the default pattern.
        /// </summary>
        private readonly int namingNumberOffset;
        /// <summary>
        /// This is a composite format string whose {0} receives the table number, and it must
        /// produce a distinct label per number, since a repeated label makes the dictionary Add
        /// throw.
        /// </summary>
        private readonly string namingPattern;
        public AzureTableConverter(int namingNumberOffset = 0, string namingPattern = null)
        {
            this.namingNumberOffset = namingNumberOffset;
            this.namingPattern = namingPattern ?? DEFAULT_NAMING_PATTERN;
        }
        private const string TableCellHeaderKind = "columnHeader";
        internal Dictionary<string, AzureResultTableSnip> ExtractAzureResultTableSnips(AnalyzeResult extractionResult, Document doc)
        {
            Dictionary<string, AzureResultTableSnip> tableCollection = new Dictionary<string, AzureResultTableSnip>();
            int tableNumber = namingNumberOffset + 1;
            // This is reset for each table and ends as one more than the highest row index holding
            // a header cell, or 0 when the table has none.
            int headerSpan = 0;
            foreach (AzureDocumentTable table in extractionResult.Tables)
            {
                headerSpan = 0;
                // Only the first bounding region is used, so a table spanning pages is placed by
                // its first region alone.
                int pageNumber = table.BoundingRegions[0].PageNumber;
                (float left, float top, float width, float height) tableCoordinates = PdfUtils.ConvertPointsToCoordinates(
                    PdfUtils.GetPdfPoints(table.BoundingRegions[0].BoundingPolygon.ToList(), pageNumber, doc));
                float pageRelativeLeft = tableCoordinates.left;
                float pageRelativeTop = tableCoordinates.top;
                float width = tableCoordinates.width;
                float height = tableCoordinates.height;

                AzureResultTableSnip tableSnip = new AzureResultTableSnip(
                    Guid.NewGuid(),
                    doc.Guid,
                    doc.FileName,
                    string.Empty,
                    pageNumber,
                    pageRelativeLeft,
                    pageRelativeTop,
                    width,
                    height,
                    string.Format(namingPattern, tableNumber),
                    default(float?));

                AzureTableContext context = new AzureTableContext
                {
                    Document = doc,
                    Table = table,
                    Page = pageNumber
                };
                // The grid size is the highest index plus one, so row indices 0 to 4 give 5 rows.
                // A merged cell writes its text only at its top-left index, and the slots it
                // covers stay null.
                int rowCount = table.Cells.Select(c => c.RowIndex).Max() + 1;
                int columnCount = table.Cells.Select(c => c.ColumnIndex).Max() + 1;
                tableSnip.CellValues = new string[rowCount, columnCount];
                foreach (DocumentTableCell c in table.Cells)
                {
                    tableSnip.CellValues[c.RowIndex, c.ColumnIndex] = c.Content;
                    if (c.Kind.ToString() == TableCellHeaderKind)
                    {
                        // Header cells in rows 0 and 1 give a headerSpan of 2, marking both rows
                        // as header.
                        headerSpan = Math.Max(headerSpan, c.RowIndex + 1);
                    }
                }
                tableSnip.HeadersSeparatorCoordinate = GetHeaderSeparatorCoordinate(context, headerSpan);
                tableSnip.ColumnSeparators = CreateColumnSeparators(context, columnCount);
                tableSnip.RowSeparators = CreateRowSeparators(context, rowCount, tableSnip.HeadersSeparatorCoordinate);
                tableNumber++;
                tableCollection.Add(tableSnip.Label, tableSnip);
            }

            return tableCollection;
        }
        private static double? GetHeaderSeparatorCoordinate(AzureTableContext context, int headerSpan)
        {
            List<RectangleF> rectangles = AzureGeometry.GetCellRectanglesForSeparators(
                context.Table.Cells.Where(c => c.RowIndex < headerSpan), context).ToList();

            if (rectangles.Count == 0)
            {
                return null;
            }

            // This is the largest Bottom among header-cell rectangles, or null when headerSpan is
            // 0 or no rectangles come back.
            return rectangles.Max(r => r.Bottom);
        }

        private static List<TableSeparator> CreateRowSeparators(AzureTableContext context, int rowCount, double? headerCoordinate)
        {
            // The last row is excluded by the predicate, so no separator is placed at the table's
            // bottom edge.
            List<TableSeparator> seps = CreateSeparators(context, rowCount, (c, i) => c.RowIndex == i && c.RowIndex < rowCount - 1,
                p => p.Bottom);

            if (!headerCoordinate.HasValue)
            {
                return seps;
            }

            // Only separators with a coordinate strictly greater than the header line are kept,
            // and with no header line all are kept.
            return seps.Where(s => s.Coord > headerCoordinate).ToList();
        }

        private static List<TableSeparator> CreateColumnSeparators(AzureTableContext context, int columnCount)
        {
            return CreateSeparators(context, columnCount, (c, i) => c.ColumnIndex == i && c.ColumnIndex < columnCount - 1,
                p => p.Right);
        }

        /// <summary>
        /// For each index, the separator sits at the greatest chosen edge among the selected single
        /// cells, so right edges 100, 102 and 101 in column 0 give 102. Indices whose matching
        /// cells are all merged are skipped, so fewer separators than cellCount - 1 can result.
        /// </summary>
        private static List<TableSeparator> CreateSeparators(AzureTableContext context, int cellCount, Func<DocumentTableCell, int, bool> selectCellFunc,
                                                             Func<RectangleF, float> getCoordinateFunc)
        {
            List<TableSeparator> seps = new List<TableSeparator>();
            for (int i = 0; i < cellCount; i++)
            {
                List<DocumentTableCell> cells = context.Table.Cells
                    .Where(c => selectCellFunc(c, i) && CellOccupiesOnlyOneRowAndColumn(c))
                    .ToList();

                if (cells.Count == 0)
                {
                    continue;
                }

                float coordinate = AzureGeometry.GetCellRectanglesForSeparators(cells, context).Max(getCoordinateFunc);
                seps.Add(new TableSeparator(coordinate, false));
            }

            return seps;
        }

        private static bool CellOccupiesOnlyOneRowAndColumn(DocumentTableCell cell)
        {
            // This is true only when both spans are 1, so a cell spanning two columns but one row
            // is excluded.
            return cell.ColumnSpan == cell.RowSpan && cell.RowSpan == 1;
        }

    }
}
