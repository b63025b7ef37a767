/*
 * Turns Azure document-analysis bounding regions into page rectangles. PdfUtils converts a
 * region's polygon to four coordinates, which are wrapped as a RectangleF. For table cells, each
 * rectangle is then mapped back through the inverse of the page rotation, using the document and
 * page held in an AzureTableContext.
 */
using Azure.AI.FormRecognizer.DocumentAnalysis;
using QualeZo.Models;
using QualeZo.Utils;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace QualeZo.Services.AzureTools
{
    /// <summary>
    /// Contains geometric calculation methods for handling Azure document intelligence bounding regions and rectangles.
    /// </summary>
    internal static class AzureGeometry
    {
        internal static RectangleF GetRect(BoundingRegion region, int pageNumber, Document doc)
        {
            var (x1c, y1c, x2c, y2c) = GetCoordinates(region, pageNumber, doc);
            // Width and height are corner differences, so (10, 20, 50, 35) gives a 40 by 15
            // rectangle at (10, 20).
            return new RectangleF(x1c, y1c, x2c - x1c, y2c - y1c);
        }

        internal static (float, float, float, float) GetCoordinates(BoundingRegion region, int pageNumber, Document doc)
        {
            return PdfUtils.ConvertPointsToCoordinates(PdfUtils.GetPdfPoints(region.BoundingPolygon.ToList(), pageNumber, doc));
        }

        internal static RectangleF RotateSeparatorRect(AzureTableContext context, RectangleF rect)
        {
            return context.Document.GetPageRotation(context.Page).InverseRotationFunction(rect);
        }

        internal static IEnumerable<RectangleF> GetCellRectanglesForSeparators(this IEnumerable<DocumentTableCell> cells, AzureTableContext context)
        {
            // Only each cell's first bounding region is used, and nothing is computed until the
            // sequence is enumerated.
            return cells.Select(c => GetRect(c.BoundingRegions[0], context.Page, context.Document))
                .Select(r => RotateSeparatorRect(context, r));
        }
    }

    internal class AzureTableContext
    {
        public Document Document { get; set; }
        public DocumentTable Table { get; set; }
        public int Page { get; set; }
    }
}
