/*
 * Draws debug rectangles onto one rendered PDF page and saves the result as a PNG image, usable
 * only when CoreGlobals.DebugMode is set. Each public drawing helper turns its input into
 * (rectangle, color) pairs and funnels into the Rects overload taking such pairs, which copies the
 * page into a temporary PDF on the desktop, reloads it, paints the rectangles in its foreground
 * and renders a bitmap. Rectangles can also be collected first with AddToBuffer and drawn together
 * by DrawFromBuffer. The settings and the buffer are static, so every caller shares them.
 */
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BitMiracle.Docotic.Pdf;
using IxdeLia.Pdf.Parser.Handlers.Structs;
using QualeZo.Models;
using DevExpress.Pdf;
using DevExpress.Pdf.Drawing;
using PdfPage = DevExpress.Pdf.PdfPage;
using QualeZo.Indexes;

namespace QualeZo.Debugger
{
    public static class DebugDraw
    {
        //Used to dynamically generate a color which can be changed through the use of alpha
        public static Color GetRandomColor(int alpha = 255)
        {
            Random random = new Random();
            // Each color channel is picked from 0 to 255; only alpha comes from the caller.
            return Color.FromArgb(alpha, random.Next(256), random.Next(256), random.Next(256));
        }

        /// <summary>
        /// When false, Rects still checks debug mode and document type but returns without drawing.
        /// </summary>
        public static bool Enabled { get; set; } = true;
        /// <summary>
        /// A non-empty value is used as the full output path instead of the desktop PNG; either way
        /// each drawing overwrites the same file unless these are changed between calls.
        /// </summary>
        public static string OutputFilePath { get; set; } = null;
        public static string OutputFileNameNoExt { get; set; } = "debug_final_image";
        /// <summary>
        /// Stands in for default(Color), which every color parameter defaults to; alpha 127 makes
        /// it half-transparent red.
        /// </summary>
        private static Color defaultColor = Color.FromArgb(127, 255, 0, 0);

        private static string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        public class TopLeftRect
        {
            private RectangleF topLeftRect;
            public TopLeftRect(Snip snip, Document snipDocument)
            {
                // The rectangle is converted through the rotation of the snip's own page once, at
                // construction, so later changes to the snip are not reflected.
                topLeftRect = snipDocument.GetPageRotation(snip.PageNumber).RotationFunction(snip.ToRectangleF());
            }
            public RectangleF Get()
            {
                return topLeftRect;
            }
        }

        /// <summary>
        /// Entries keep no page number, so DrawFromBuffer paints them all on whichever page it is
        /// given.
        /// </summary>
        private static List<(TopLeftRect, Color)> buffer = new List<(TopLeftRect, Color)>();

        public static void AddToBuffer(TopLeftRect rect, Color color = default(Color))
        {
            buffer.Add((rect, color));
        }

        public static void DrawFromBuffer(IDocument document, int pageNumber)
        {
            Rects(document, pageNumber, buffer.Select(rc => (rc.Item1.Get(), rc.Item2)));
            // Cleared only after drawing; if Rects throws, the buffered entries remain.
            buffer.Clear();
        }

        /// <summary>
        /// Draw all locations in the specified page of an index.
        /// </summary>
        public static void IndexLocations<T>(IDocument document, int pageNumber, IDictionary<T, List<IndexedLocation>> index, Color color = default(Color))
        {
            // Locations from every key are merged and only those on pageNumber are kept, all drawn
            // in the same color.
            var locations = index
                .SelectMany(dictEntry => dictEntry.Value)
                .Where(location => location.PageNumber == pageNumber)
                .Select(location => (location.ToRectangleF(), color))
                .ToList();

            Rects(document, pageNumber, locations);
        }

        /// <summary>
        /// Debug/draw a whole Azure page.
        /// </summary>
        public static void AzurePage(Document document, int pageNumber, IAzurePage page, Color color = default(Color))
        {
            var locations = page
                .Lines
                .SelectMany(line => line)
                .Select(word => (word.Rectangle, color))
                .ToList();

            Rects(document, pageNumber, locations);
        }

        /// <summary>
        /// Debug/draw a single rectangle in a given page.
        /// </summary>
        public static void Rect(IDocument document, int pageNumber, RectangleF rect, Color color = default(Color))
        {
            Rects(document, pageNumber, new List<(RectangleF, Color)> { (rect, color) });
        }

        /// <summary>
        /// Debug/draw rectangles in a given page.
        /// </summary>
        public static void Rects(IDocument document, int pageNumber, List<RectangleF> rects, Color color = default(Color))
        {
            List<(RectangleF, Color)> rectsWithColors = rects
                .Select(r => (r, color))
                .ToList();

            Rects(document, pageNumber, rectsWithColors);
        }

        public static void Rects(IDocument document, int pageNumber, IEnumerable<(RectangleF, Color)> rects)
        {
            // Checked before Enabled, so calling outside debug mode throws even when drawing is
            // turned off.
            if (!CoreGlobals.DebugMode)
            {
                throw new InvalidOperationException("Using DebugDraw is only possible in Debug mode.");
            }

            if (!(document is Document))
            {
                throw new ArgumentException("Cannot use a document which doesn't have a document processor.");
            }

            if (!Enabled)
            {
                return;
            }

            //Call the pdf
            string filename = desktopPath + "/debug_temp.pdf";

            // The requested page, with pageNumber counted from 1, is copied alone into a temporary
            // PDF, and the source processor is released before any drawing.
            using (var myDoc = (document as Document).GetDocumentProcessor())
            {
                using (var myPdf = new DevExpress.Pdf.PdfDocumentProcessor())
                {
                    var pdfPage = myDoc.Document.Pages[pageNumber - 1];

                    myPdf.CreateEmptyDocument(filename);
                    myPdf.Document.Pages.Add(pdfPage);
                    myPdf.CloseDocument();
                }
            }

            using (var myPdf = new DevExpress.Pdf.PdfDocumentProcessor())
            {

                // Reloading the temporary file gives a document whose only page is at index 0.
                myPdf.LoadDocument(filename);
                var page = myPdf.Document.Pages[0];

                string finalImagePath;
                using (var graphics = PrepareGraphics(myPdf, page))
                {
                
                    // Rectangles are filled in the order given, so later ones cover earlier ones
                    // where they overlap.
                    foreach (var (rect, color) in rects)
                    {
                        using (var brush = new SolidBrush(color != default(Color) ? color : defaultColor))
                        {
                            graphics.FillRectangle(brush, rect);
                        }
                    }

                    // Coordinates are mapped at StandardDPI on both axes, so rectangle values are
                    // taken in PDF points.
                    graphics.AddToPageForeground(page, CoreConstants.StandardDPI, CoreConstants.StandardDPI);
                }

                var image = myPdf.CreateBitmap(1, 1080);
                //If there is not a selected file output path during post-processing, save image to desktop.
                finalImagePath = string.IsNullOrEmpty(OutputFilePath)
                    ? desktopPath + "/" + OutputFileNameNoExt + ".png"
                    : OutputFilePath;
 
                image.Save(finalImagePath);
            }

            //Delete the temporary debug PDF
            System.IO.File.Delete(filename);
        }

        private static PdfGraphics PrepareGraphics(PdfDocumentProcessor documentProcessor, PdfPage page)
        {
            var graphics = documentProcessor.CreateGraphics();

            float width = (float)page.CropBox.Width;
            float height = (float)page.CropBox.Height;

            // The graphics are turned opposite to the page's Rotate value and shifted back into
            // view, so rectangles given in the unrotated page's coordinates land on the shown
            // page; any other Rotate value, including 0, leaves them unchanged.
            switch (page.Rotate)
            {
                case 90:
                    graphics.RotateTransform(-90);
                    graphics.TranslateTransform(-height, 0);
                    break;
                case 180:
                    graphics.RotateTransform(-180);
                    graphics.TranslateTransform(-width, -height);
                    break;
                case 270:
                    graphics.RotateTransform(-270);
                    graphics.TranslateTransform(0, -width);
                    break;
            }

            return graphics;
        }
    }
}
