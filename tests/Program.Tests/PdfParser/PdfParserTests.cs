using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxdeLia.Pdf.Parser;
using IxdeLia.Pdf.Parser.Models;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Xunit;

namespace Program.Tests.PdfParsing
{
    /// <summary>
    /// PDFs are built in memory with PdfSharp and read back by PdfParser. Positions are in points
    /// with y growing upward, so a word's top is its baseline plus the ascent.
    /// </summary>
    public class PdfParserTests
    {
        // Helvetica (standard 14, not embedded): ascender 718, descender -207, per 1000 units.
        private const double Ascent = 12 * 0.718, Descent = 12 * 0.207;

        // Text drawn along +Y from (300, 100): upright on a page shown turned 90 degrees clockwise.
        private const string TurnedText = "BT /F1 12 Tf 0 1 -1 0 300 100 Tm (Amount 99,50) Tj ET";

        /// <summary>
        /// Page 1 upright (code 200 is the "fi" ligature glyph); page 2 turned 90 degrees clockwise,
        /// with a crop box that starts at (50, 50).
        /// </summary>
        private static List<PageWords> ParseTwoPagePdf()
        {
            return Parse(
                (0, null, "BT /F1 12 Tf 1 0 0 1 100 700 Tm (Total 1234,56) Tj ET BT /F1 12 Tf 1 0 0 1 100 650 Tm (\\310nal) Tj ET"),
                (90, CropBox, TurnedText));
        }

        /// <summary>
        /// 545 - 50 = 495 wide and 792 - 50 = 742 high, the sizes expected for page 2.
        /// </summary>
        private static readonly PdfRectangle CropBox = new PdfRectangle(new XPoint(50, 50), new XPoint(545, 792));

        private static List<PageWords> Parse(params (int Rotate, PdfRectangle CropBox, string Content)[] pages)
        {
            var document = new PdfDocument();
            foreach (var page in pages)
            {
                AddPage(document, page.Rotate, page.CropBox, page.Content);
            }
            using (var stream = new MemoryStream())
            {
                // Passing false keeps the stream open; rewinding it lets the parser read from the
                // start.
                document.Save(stream, false);
                stream.Position = 0;
                using (IPdfParser parser = new PdfParser(stream))
                {
                    return parser.EnumerateWordsByPage().ToList();
                }
            }
        }

        private static void AddPage(PdfDocument document, int rotate, PdfRectangle cropBox, string content)
        {
            PdfPage page = document.AddPage();
            // A4 in points; page 1 has no crop box, so its size is the media box, 595 by 842.
            page.MediaBox = new PdfRectangle(new XPoint(0, 0), new XPoint(595, 842));
            if (cropBox != null)
            {
                page.CropBox = cropBox;
            }
            page.Rotate = rotate;
            var encoding = new PdfDictionary(document);
            encoding.Elements["/BaseEncoding"] = new PdfName("/WinAnsiEncoding");
            // The Differences entry maps code 200 to the fi glyph; \310 in the content is octal
            // for 200.
            encoding.Elements["/Differences"] = new PdfArray(document, new PdfInteger(200), new PdfName("/fi"));
            var font = new PdfDictionary(document);
            font.Elements["/Type"] = new PdfName("/Font");
            font.Elements["/Subtype"] = new PdfName("/Type1");
            // Helvetica is not embedded, so widths come from its standard metrics: "Total" is 611
            // + 556 + 278 + 556 + 222 = 2,223 units, 26.68 points at size 12.
            font.Elements["/BaseFont"] = new PdfName("/Helvetica");
            font.Elements["/Encoding"] = encoding;
            var fonts = new PdfDictionary(document);
            fonts.Elements["/F1"] = font;
            page.Resources.Elements["/Font"] = fonts;
            page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes(content));
        }

        [Fact]
        public void EnumerateWordsByPage_GivesWordsWithTheirPlaceInUnrotatedPageSpace()
        {
            List<PageWords> pages = ParseTwoPagePdf();

            Assert.Equal(new[] { 1, 2 }, pages.Select(p => p.PageNumber));
            Assert.Equal(new[] { 0, 90 }, pages.Select(p => p.Rotate));
            Assert.Equal(new[] { 595d, 495d }, pages.Select(p => p.Width));
            Assert.Equal(new[] { 842d, 742d }, pages.Select(p => p.Height));
            Assert.Equal(new[] { "Total", "1234,56", "final" }, pages[0].Words.Select(w => w.Text));
            Assert.Equal(new[] { "Amount", "99,50" }, pages[1].Words.Select(w => w.Text));

            // Upright: the top-left corner sits one ascent above the baseline at (100, 700).
            Word total = pages[0].Words[0];
            AssertRectangle(total.Rectangle, 100, 700 + Ascent, 12 * 2.223, Ascent + Descent, 0);
            Assert.Equal("Total", string.Concat(total.Characters.Select(c => c.UnicodeData)));
            AssertRectangle(total.Characters[1].Rectangle, 100 + 12 * 0.611, 700 + Ascent, 12 * 0.556, Ascent + Descent, 0);
            Assert.Equal(100, total.Rectangle.BoundingRectangle.X, 2);
            // The bounding rectangle starts at the bottom edge: 700 - 2.484 = 697.52.
            Assert.Equal(700 - Descent, total.Rectangle.BoundingRectangle.Y, 2);

            // Turned text runs up the page from the baseline start (300, 100); its top edge lies
            // one ascent to the left. Coordinates count from the crop box origin (50, 50).
            Word amount = pages[1].Words[0];
            // Left is 300 - 8.616 - 50 = 241.38 and top is 100 - 50 = 50; "Amount 99,50" starts
            // with a word 3,446 units long.
            AssertRectangle(amount.Rectangle, 300 - Ascent - 50, 100 - 50, 12 * 3.446, Ascent + Descent, Math.PI / 2);
            Assert.Equal(300 - Ascent - 50, amount.Rectangle.BoundingRectangle.X, 2);
            Assert.Equal(50, amount.Rectangle.BoundingRectangle.Y, 2);
            // Turned by 90 degrees, the bounding rectangle swaps width and height.
            Assert.Equal(Ascent + Descent, amount.Rectangle.BoundingRectangle.Width, 2);
            Assert.Equal(12 * 3.446, amount.Rectangle.BoundingRectangle.Height, 2);
        }

        [Fact]
        public void EnumerateWordsByPage_SpellsOutLigatureGlyphInOneCharacter()
        {
            Word final = ParseTwoPagePdf()[0].Words[2];

            Assert.Equal(new[] { "fi", "n", "a", "l" }, final.Characters.Select(c => c.UnicodeData));
            AssertRectangle(final.Characters[0].Rectangle, 100, 650 + Ascent, 12 * 0.5, Ascent + Descent, 0);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(90)]
        [InlineData(180)]
        [InlineData(270)]
        public void EnumerateWordsByPage_KeepsPlaceAndDrawingOrderWhateverThePageRotation(int rotate)
        {
            PageWords page = Parse((rotate, CropBox, TurnedText + " BT /F1 12 Tf 1 0 0 1 100 700 Tm (Total) Tj ET"))[0];

            Assert.Equal(rotate, page.Rotate);
            // Words stay in drawing order whatever the rotation.
            Assert.Equal(new[] { "Amount", "99,50", "Total" }, page.Words.Select(w => w.Text));
            AssertRectangle(page.Words[0].Rectangle, 300 - Ascent - 50, 100 - 50, 12 * 3.446, Ascent + Descent, Math.PI / 2);
            // 100 - 50 = 50 and 700 + 8.616 - 50 = 658.62, the same under every rotation.
            AssertRectangle(page.Words[2].Rectangle, 100 - 50, 700 + Ascent - 50, 12 * 2.223, Ascent + Descent, 0);
        }

        private static void AssertRectangle(OrientedRectangle r, double left, double top, double width, double height, double angle)
        {
            Assert.Equal(left, r.Left, 2);
            Assert.Equal(top, r.Top, 2);
            Assert.Equal(width, r.Width, 2);
            Assert.Equal(height, r.Height, 2);
            // The angle is in radians and checked to three decimals.
            Assert.Equal(angle, r.Angle, 3);
        }
    }
}
