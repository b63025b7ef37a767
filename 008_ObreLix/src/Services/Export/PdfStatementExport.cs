/*
 * Writes a review result into a PDF. Review items become tickmark shapes grouped by page, which
 * are drawn through PdfDrawer onto per-page graphics and placed in each page's foreground.
 * Commented items then become colored text annotations, and an optional summary is added by the
 * summary drawer. The document is then saved to the target path. One DocumentProcessor from the
 * document is shared by these steps, and ExportToPdf disposes it even if a step throws.
 */
using ObreLix.Drawing;
using ObreLix.Interfaces;
using ObreLix.Models.DataStorage;
using ObreLix.Models.Drawing;
using ObreLix.Services.DocumentProcessing;
using DevExpress.Pdf;
using QualeZo;
using QualeZo.Models;
using ObreLix.Resources.Extensions;
using QualeZo.Models.Documents;
using QualeZo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ObreLix.Services.Export;

public class PdfStatementExport
{
    /// <summary>
    /// Static, so the user name is looked up once and shared by every instance.
    /// </summary>
    private static string userName;

    private ObreLix.Drawing.PdfDrawer pdfDrawer;

    private ObreLix.Models.Drawing.IDrawableItemsFactory drawableItemsFactory;

    private ObreLix.Interfaces.ISummaryDrawer summaryDrawer;

    public PdfStatementExport(ObreLix.Drawing.PdfDrawer _pdfDrawer, ObreLix.Models.Drawing.IDrawableItemsFactory _drawableItemsFactory, ObreLix.Interfaces.ISummaryDrawer _summaryDrawer)
    {
        this.pdfDrawer = _pdfDrawer;
        this.drawableItemsFactory = _drawableItemsFactory;
        this.summaryDrawer = _summaryDrawer;
    }

    public void ExportToPdf(IPribevioDocument pribevioDocument, List<ReviewItem> reviewItems, List<ReviewItem> comments,
        string filePath, bool addSummary)
    {
        // Page numbers in this dictionary are 1-based; each use below subtracts one to index
        // Document.Pages.
        var shapesByPage = this.GetDrawablesByPage(reviewItems);
        DocumentProcessor processor = null;

        try
        {
            processor = pribevioDocument.GetDocumentProcessor();

            var graphicsByPage = shapesByPage.Select(g => (g.Key, processor.PrepareGraphics(processor.Document.Pages[g.Key - 1])))
                .ToDictionary(g => g.Key, g => g.Item2);

            foreach (var keyValue in graphicsByPage)
            {
                var page = processor.Document.Pages[keyValue.Key - 1];
                // The drawer is given the current page before its shapes are drawn, so coordinates
                // are converted for this page.
                this.pdfDrawer.SetPageOnICoordinateConverter(page);

                if (shapesByPage.TryGetValue(keyValue.Key, out var list))
                {
                    this.DrawTickmarksOnPage(keyValue.Value, list);
                }

                // Places the drawn graphics on the page at the standard DPI on both axes, then
                // releases the graphics object.
                keyValue.Value.AddToPageForeground(page, (float)CoreConstants.StandardDPI, (float)CoreConstants.StandardDPI);
                keyValue.Value.Dispose();
            }

            // Comment items are appended to the review items so annotations and summary see both;
            // NotAvailable items take part here even though they get no tickmark.
            var itemsWithComment = reviewItems.Concat(comments).ToList();

            if (itemsWithComment.Any())
            {
                this.AddPDFCommentsToDocument(pribevioDocument, itemsWithComment, processor);
            }
            if (addSummary)
            {
                this.summaryDrawer.AddExportSummaryToDocument(itemsWithComment, processor);
            }

            processor.SaveDocument(filePath);
        }
        finally
        {
            processor?.Dispose();
        }
    }

    private void DrawTickmarksOnPage(PdfGraphics g, List<IDrawableShape> drawableItems)
    {
        var graphic = new PdfFileGraphic(g);
        this.pdfDrawer.Graphics = graphic;
        // Each page gets a fresh PdfFileGraphic, and StartSession runs before anything is drawn on
        // it.
        this.pdfDrawer.StartSession();

        foreach (var drawableShape in drawableItems)
        {
            drawableShape.Draw(this.pdfDrawer);
        }
    }

    private Dictionary<int, List<IDrawableShape>> GetDrawablesByPage(List<ReviewItem> reviewItems)
    {
        var res = new Dictionary<int, List<IDrawableShape>>();

        foreach (var item in reviewItems)
        {
            // NotAvailable items get no shape, and a page holding only such items gets no graphics
            // at all.
            if (item.Status == ReviewStatus.NotAvailable)
            {
                continue;
            }

            if (!res.ContainsKey(item.PageNumber))
            {
                res.Add(item.PageNumber, new List<IDrawableShape>());
            }

            res[item.PageNumber].Add(this.drawableItemsFactory.CreateStatementTickmark(item));

            // Prior-year consistency items also mark each of their context items on that context's
            // own page, so one item can add shapes to several pages.
            if (item.Type == ReviewType.PreviousYearConsistency)
            {
                foreach (var context in item.ContextItems)
                {
                    if (!res.ContainsKey(context.PageNumber))
                    {
                        res.Add(context.PageNumber, new List<IDrawableShape>());
                    }

                    res[context.PageNumber].Add(this.drawableItemsFactory.CreateStatementTickmark(context));
                }
            }
        }

        return res;
    }

    private void AddPDFCommentsToDocument(IPribevioDocument document, IEnumerable<ReviewItem> reviewItems, DocumentProcessor processor = null)
    {
        // The processor is disposed only if this method created it; a caller-supplied one, as from
        // ExportToPdf, stays open for saving.
        var processorPassed = processor != null;
        try
        {
            if (!processorPassed)
            {
                processor = document.GetDocumentProcessor();
            }

            var commentedItems = reviewItems.Where(item => !string.IsNullOrEmpty(item.Comment));
            // Only items with a non-empty comment get an annotation, placed on Target.PageNumber
            // rather than the item's own PageNumber.
            foreach (var item in commentedItems.OrderBy(item => item.Target.PageNumber))
            {
                string message = item.Comment;

                int pageNumber = item.Target.PageNumber;
                PdfPage page = processor.Document.Pages[pageNumber - 1];
                var point = GetCommentPdfPoint(item, page);
                var textAnnotation = processor.AddTextAnnotation(pageNumber, point);
                textAnnotation.Author = this.GetDisplayUserName();
                textAnnotation.Contents = message;
                textAnnotation.IconName = "Comment";
                if (item.Status == ReviewStatus.Declined)
                {
                    // Declined items get a light red note, and every other status gets a light
                    // green one.
                    textAnnotation.Color = new PdfRGBColor(0.97, 0.73, 0.72);
                }
                else
                {
                    textAnnotation.Color = new PdfRGBColor(0.71, 0.92, 0.72);
                }
            }
        }
        finally
        {
            if (!processorPassed)
                processor?.Dispose();
        }
    }

    private static PdfPoint GetCommentPdfPoint(ReviewItem item, PdfPage page)
    {
        RectangleF tickmarkLocation;
        RectangleF tickmarkRectangle;
        // With no tickmark (a default rectangle) the note uses the target's bottom-right corner,
        // otherwise the tickmark's top-right; for example, a target at X 10, Y 20, width 30,
        // height 40 gives (40, 60).
        if (item.TickmarkLocation == default(RectangleF))
        {
            tickmarkLocation = new RectangleF(
                item.TargetLocation.Right,
                item.TargetLocation.Bottom,
                item.TargetLocation.Width,
                item.TargetLocation.Height);
        }
        else
        {
            tickmarkLocation = new RectangleF(
                item.TickmarkLocation.Right,
                item.TickmarkLocation.Top,
                item.TickmarkLocation.Width,
                item.TickmarkLocation.Height);
        }
        tickmarkRectangle = new RectangleF(
            tickmarkLocation.Left,
            tickmarkLocation.Top,
            tickmarkLocation.Width,
            tickmarkLocation.Height);
        
        // Only X and Y of the chosen corner are used, converted through the page crop box and
        // rotation into the annotation point.
        return page.CropBox.GetScreenPointWithRotation(
            tickmarkRectangle.X, tickmarkRectangle.Y, page.Rotate);
    }

    private string GetDisplayUserName()
    {
        if (userName == null)
        {
            try
            {
                userName = Environment.UserName;
            }
            catch (Exception)
            {
                userName = string.Empty;
            }
        }

        return userName;
    }
}
