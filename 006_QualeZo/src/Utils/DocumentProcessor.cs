/*
 * Wraps the DevExpress PDF processor to read, assemble and draw on PDF documents. Word extraction
 * calls NextWord until it returns null and drops words turned more than a quarter of a right angle
 * off the nearest axis. The words come back either as one list or grouped per page. Page helpers
 * copy pages between processors through a page-number mapping, rasterize a page into a new
 * processor, and turn image files into new pages. Drawing and measuring go through PrepareGraphics
 * so that coordinates follow the page as it is displayed, and pages are addressed by 1-based
 * number throughout.
 */
using DevExpress.Pdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace QualeZo.Utils
{
    /// <summary>
    /// Utility class for converting general files to PDF. Depends on the PDF library devexpress, hence its location in the core project.
    /// </summary>
    public class DocumentProcessor : PdfDocumentProcessor
    {
        public DocumentProcessor()
        {
        }

        /// <summary>
        /// Builds a processor that holds the document parsed from the given bytes.
        /// </summary>
        public DocumentProcessor(byte[] data)
        {
            using Stream stream = new MemoryStream(data);
            LoadDocument(stream, true);
        }

        /// <summary>
        /// Returns true if text was rotated (even slightly).
        /// </summary>
        public bool isDiagonaltext(PdfPageWord word)
        {
            double halfPi = Math.PI / 2;
            // Only the first rectangle's angle is used, and the remainder is how far it lies past
            // a multiple of 90 degrees. The Min below gives the distance to the nearer multiple.
            // At 0.5 rad the remainder is 0.5 and the other side is about 1.07, so 0.5 exceeds π/8
            // (about 0.39) and the word is diagonal. At exactly π/2 the distance is 0, so the word
            // is not diagonal.
            double angleDeltaWith90Degrees = word.Rectangles[0].Angle % (halfPi);
            if (Math.Min(angleDeltaWith90Degrees, halfPi - angleDeltaWith90Degrees) > halfPi / 4)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Yields one boxed (List&lt;PdfPageWord&gt;, int) tuple per page, starting at page 1, with
        /// diagonal words left out. When a word on a later page arrives, it is not consumed. The
        /// current list is yielded, the counter goes up by one and the same word is tested again,
        /// so a page with no words still yields an empty list.
        /// </summary>
        public IEnumerable EnumerateWordsByPage()
        {
            List<PdfPageWord> result = new(500);
            PdfPageWord word = NextWord();
            int lastPageNumber = 1;
            bool warned = false;

            while (word != null)
            {
                if (word.PageNumber == lastPageNumber)
                {
                    if (!isDiagonaltext(word))
                    {
                        result.Add(word);
                        word = NextWord();
                    }
                    else
                    {
                        word = NextWord();
                    }
                }
                else if (word.PageNumber > lastPageNumber)
                {
                    yield return (result, lastPageNumber);

                    lastPageNumber++;
                    result = new List<PdfPageWord>(500);
                }
                else
                {
                    // Words reported on an earlier page are skipped, and only the first one logs a
                    // warning.
                    if (!warned)
                    {
                        warned = true;
                        CoreGlobals.Logger?.Warn($"NextWord iterator returned word on previous page.");
                    }

                    word = NextWord();
                }
            }

            // Runs once NextWord returns null, so the last page is always yielded. A document with
            // no words yields one empty list for page 1.
            yield return (result, lastPageNumber);
        }

        /// <summary>
        /// Converts the 1-based page number to the collection's 0-based index.
        /// </summary>
        public PdfPage GetPage(int pageNumber)
        {
            return Document.Pages[pageNumber - 1];
        }

        /// <summary>
        /// Keys are 1-based target page numbers in this document, and values are page numbers in
        /// processor. A key one past the current page count appends, a key inside the document
        /// replaces that page, and a larger key is skipped with a warning. Appends depend on the
        /// order in which keys are enumerated: with 3 pages, keys 4 then 5 add two pages, while 5
        /// before 4 skips 5.
        /// </summary>
        public void ApplyMapping(Dictionary<int, int> mapping, DocumentProcessor processor)
        {
            foreach (int pageNumber in mapping.Keys)
            {
                PdfPage page = processor.GetPage(mapping[pageNumber]);

                if (Document.Pages.Count < pageNumber - 1)
                {
                    CoreGlobals.Logger?.Warn($"function=ApplyMapping;message=Could not add page because previous pages were missing;pageNumber={pageNumber}");
                }
                else if (Document.Pages.Count == pageNumber - 1)
                {
                    Document.Pages.Add(page);
                }
                else
                {
                    Document.Pages[pageNumber - 1] = page;
                }
            }
        }

        /// <summary>
        /// Measures text wrapped to drawableRect's width and height. It uses the page's rotation
        /// from PrepareGraphics and StandardDPI resolution, the same setup DrawText draws with.
        /// </summary>
        public SizeF MeasureString(PdfPage page, string text, RectangleF drawableRect, Font font)
        {
            using PdfGraphics graphics = PrepareGraphics(page);

            return graphics.MeasureString(text, font, new SizeF(drawableRect.Width, drawableRect.Height), PdfStringFormat.GenericDefault, CoreConstants.StandardDPI, CoreConstants.StandardDPI);
        }

        /// <summary>
        /// Draws a string with the intended layout, and returns the number of units of the page height used.
        /// </summary>
        public float DrawText(PdfPage page, string? text, RectangleF layoutBox, Font font, Color color)
        {
            // The result is the full layoutBox height, not the measured text height. Null or
            // whitespace text draws nothing and returns 0.
            if (!string.IsNullOrWhiteSpace(text))
            {
                using PdfGraphics graphics = PrepareGraphics(page);
                using SolidBrush brush = new SolidBrush(color);
                graphics.DrawString(text, font, brush, layoutBox, PdfStringFormat.GenericDefault);
                // The drawing becomes part of the page only once the graphics are added to its
                // foreground, before they are disposed.
                graphics.AddToPageForeground(page, CoreConstants.StandardDPI, CoreConstants.StandardDPI);
                return layoutBox.Height;
            }

            return 0;
        }

        /// <summary>
        /// Collects every non-diagonal word from all pages into one list, with the same filter and
        /// NextWord calls as EnumerateWordsByPage.
        /// </summary>
        public List<PdfPageWord> GetAllWords()
        {
            List<PdfPageWord> result = new();
            PdfPageWord word = NextWord();

            while (word != null)
            {
                if (!isDiagonaltext(word))
                {
                    result.Add(word);
                    word = NextWord();
                }
                else
                {
                    word = NextWord();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns graphics whose coordinates are turned back by the page's Rotate value, so a
        /// point lands where it appears on the displayed page. The caller disposes the result.
        /// Rotate values other than 90, 180 and 270 leave the graphics untransformed.
        /// </summary>
        public PdfGraphics PrepareGraphics(PdfPage page)
        {
            PdfGraphics graphics = CreateGraphics();
            float width = (float)page.CropBox.Width;
            float heigth = (float)page.CropBox.Height;

            switch (page.Rotate)
            {
                case 90:
                    graphics.RotateTransform(-90);
                    graphics.TranslateTransform(-heigth, 0);
                    break;
                case 180:
                    graphics.RotateTransform(-180);
                    graphics.TranslateTransform(-width, -heigth);
                    break;
                case 270:
                    graphics.RotateTransform(-270);
                    graphics.TranslateTransform(0, -width);
                    break;
            }

            return graphics;
        }

        /// <summary>
        /// Appends one page for each page frame of the TIFF file.
        /// </summary>
        public void MakeTiffIntoPdf(string filePath)
        {
            // Create our sized down PDF from TIFF image
            using Bitmap originalImage = (Bitmap)Image.FromFile(filePath);

            int numFrames = originalImage.GetFrameCount(FrameDimension.Page);

            for (int currentFrame = 0; currentFrame < numFrames; currentFrame++)
            {
                originalImage.SelectActiveFrame(FrameDimension.Page, currentFrame);
                // Integer division gives a whole scale-down factor. With D as StandardDPI, a
                // largest edge under 17·D pixels keeps ratio 1 and an edge from 17·D to 34·D−1
                // gives 2, which keeps each page edge under 17·D.
                int resizeRatio = (Math.Max(originalImage.Width, originalImage.Height) / (17 * CoreConstants.StandardDPI)) + 1;
                PdfRectangle box = new(0, 0, originalImage.Width / resizeRatio, originalImage.Height / resizeRatio);
                using MemoryStream stream = new();
                using PdfGraphics pdfGraphic = CreateGraphics();
                // Saving the active frame and reloading it from the stream gives DrawImage a
                // separate image of the selected frame.
                originalImage.Save(stream, ImageFormat.Tiff);
                RenderNewPage(box, pdfGraphic);
                pdfGraphic.DrawImage(Image.FromStream(stream), new RectangleF(0, 0, originalImage.Width / resizeRatio, originalImage.Height / resizeRatio));
                // RenderNewPage appended the page, so it is the last one in the document.
                pdfGraphic.AddToPageForeground(Document.Pages[Document.Pages.Count - 1], CoreConstants.StandardDPI, CoreConstants.StandardDPI);
            }
        }

        /// <summary>
        /// Render a bitmap of specified page num to a pdf and return it as DocumentProcessor
        /// </summary>
        public DocumentProcessor? ConvertPageToBitmap(int pageNumber)
        {
            // Only the upper bound is checked: a page number beyond the end returns null.
            if (pageNumber > Document.Pages.Count)
            {
                return null;
            }

            // The result is a new one-page processor holding an image of the source page, and this
            // document gains no page.
            DocumentProcessor ImagedPdfDocument = new();
            ImagedPdfDocument.CreateEmptyDocument();
            PdfPage page = GetPage(pageNumber);
            AddPageAsBitmap(ImagedPdfDocument, page, pageNumber);
            return ImagedPdfDocument;
        }

        /// <summary>
        /// Renders the first page as a bitmap for OCR, at the same resolution as AddPageAsBitmap.
        /// The scale is StandardDPI times page units per pixel, as the OCR coordinate converter
        /// expects.
        /// </summary>
        public (Bitmap bitmap, float scale) ConvertPageToBitmap()
        {
            PdfPage page = GetPage(1);
            double largestEdge = Math.Max(PdfUtils.PageWidth(page), PdfUtils.PageHeight(page));
            // Sampling is two pixels per page unit, capped at 1684. An edge of 612 gives 1224
            // pixels and a scale of StandardDPI/2, while an edge of 1000 is capped to 1684, giving
            // StandardDPI·1000/1684.
            int resolution = Math.Min(1684, (int)Math.Round(largestEdge * 2));
            return (CreateBitmap(1, resolution), (float)(CoreConstants.StandardDPI * largestEdge / resolution));
        }

        /// <summary>
        /// Rasterizes a given pdf page by rendering it as a bitmap
        /// This can be quite expensive. Only use it if absolutely necessary
        /// </summary>
        private void AddPageAsBitmap(DocumentProcessor ImagedPdfDocument, PdfPage page, int originalPageNumber)
        {
            using PdfGraphics pdfGraphic = ImagedPdfDocument.CreateGraphics();

            //compress images as jpeg
            pdfGraphic.ConvertImagesToJpeg = true;
            pdfGraphic.JpegImageQuality = DevExpress.Pdf.PdfGraphicsJpegImageQuality.Medium;

            //reset crop angle to 0 to make page created as it would appear in reader
            int originalCropAngle = page.Rotate;
            // The source page's Rotate value is changed while rendering and restored afterwards.
            // The new page is also given the original value.
            page.Rotate = 0;

            // Measured while Rotate is 0, the same state in which CreateBitmap renders below, so
            // the box and the bitmap describe the page in one orientation.
            double width = PdfUtils.PageWidth(page);
            double height = PdfUtils.PageHeight(page);
            //get dimensions
            PdfRectangle box = new PdfRectangle(0, 0, width, height);

            // RenderNewPage returns the new page's number, which is used below to fetch the page
            // to draw on.
            int pageNumberInDocumentProcessor = ImagedPdfDocument.RenderNewPage(box, pdfGraphic);
            // Uses the same two-per-unit resolution with the 1684 cap as the parameterless
            // ConvertPageToBitmap, so both rasterizations share one scale.
            int resolution = Math.Min(1684, (int)Math.Round(Math.Max(width, height) * 2));

            using (var image = CreateBitmap(originalPageNumber, resolution))
            {
                //draw image and destroy image to clear up memory
                pdfGraphic.DrawImage(image, new RectangleF(0, 0, (float)box.Width, (float)box.Height));
            }
            
            // add graphics onto page
            PdfPage tempPage = ImagedPdfDocument.GetPage(pageNumberInDocumentProcessor);
            pdfGraphic.AddToPageForeground(tempPage, CoreConstants.StandardDPI, CoreConstants.StandardDPI);
            
            //reset rotation to normal
            tempPage.Rotate = originalCropAngle;
            // Restoring the source page puts its displayed orientation back to what it was before
            // the call.
            page.Rotate = originalCropAngle;
        }

        public void MakeImageIntoPdf(string filePath)
        {
            using (PdfGraphics pdfGraphic = CreateGraphics())
            using (Image originalImage = Image.FromFile(filePath))
            {
                // Uses the same whole-number scale-down as MakeTiffIntoPdf and adds a single page
                // for the image.
                int resizeRatio = (Math.Max(originalImage.Width, originalImage.Height) / (17 * CoreConstants.StandardDPI)) + 1;
                PdfRectangle box = new PdfRectangle(0, 0, originalImage.Width / resizeRatio, originalImage.Height / resizeRatio);
                RenderNewPage(box, pdfGraphic);
                pdfGraphic.DrawImage(originalImage, new RectangleF(0, 0, originalImage.Width / resizeRatio, originalImage.Height / resizeRatio));
                pdfGraphic.AddToPageForeground(Document.Pages[Document.Pages.Count - 1], CoreConstants.StandardDPI, CoreConstants.StandardDPI);
            }
        }
    }
}
