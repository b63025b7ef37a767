/*
 * Tests the PDF redaction, compression and copying helpers, and the page mapping of snips. Each
 * test builds or writes a PDF into a temporary folder, runs one helper, and reads the result back
 * with PdfPig.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using QualeZo.BitMiracle;
using QualeZo.Models;
using UglyToad.PdfPig;
using Xunit;

namespace Program.Tests.QualeZoTests
{
    public class PdfEditingTests
    {
        /// <summary>
        /// The text "Secret 1234" has its top at 100 and "Public 99" at 300. Each test writes its
        /// own copy, because redaction changes the file in place.
        /// </summary>
        private static readonly byte[] TwoLines = QualeZoTestData.Pdf(new[] { (100.0, 100.0, "Secret 1234"), (100.0, 300.0, "Public 99") });

        /// <summary>
        /// The text of all pages, joined by spaces.
        /// </summary>
        private static string Text(string path)
        {
            using var pdf = PdfDocument.Open(path);
            return string.Join(" ", pdf.GetPages().Select(p => p.Text));
        }

        [Fact]
        public void RedactPdf_RemovesTheTextInTheAreaAndKeepsTheRest()
        {
            string path = QualeZoTestData.WriteTemp(TwoLines, "redact.pdf");

            // Key 0 is the only page. The rectangle spans 95 to 115 from the top, around the first
            // line at 100, and stays well away from the second line at 300.
            BitMiracleEditing.RedactPdf(path, new Dictionary<int, List<RectangleF>> { [0] = new List<RectangleF> { new RectangleF(90, 95, 200, 20) } });

            string text = Text(path);
            Assert.DoesNotContain("Secret", text);
            Assert.DoesNotContain("1234", text);
            Assert.Contains("Public", text);
        }

        [Fact]
        public void CompressPDF_AndCopyPdf_KeepTheText()
        {
            string path = QualeZoTestData.WriteTemp(TwoLines, "source.pdf");

            BitMiracleCompression.CompressPDF(path, path + ".small.pdf");
            // The copy is made from the compressed file, so both steps must keep the text.
            BitMiracleEditing.CopyPdf(path + ".small.pdf", path + ".copy.pdf", null);

            Assert.Contains("Secret 1234", Text(path + ".small.pdf"));
            Assert.Contains("Public 99", Text(path + ".copy.pdf"));
        }

        [Fact]
        public void SnipPageMapping_OfAFileWhoseChecksumNoLongerMatches_KeepsThePagesWithSnips()
        {
            var page = new[] { (100.0, 100.0, "Page") };
            var document = new Document { FilePath = QualeZoTestData.WriteTemp(QualeZoTestData.Pdf(page, page, page), "changed.pdf"), FileName = "changed.pdf" };
            // The stored checksum cannot match the written file.
            document.SetExpectedChecksum("checksum of the imported file", true);
            var snip = Snip.CreateSnipFromRectangle(typeof(ReviewSnip), new RectangleF(100, 100, 20, 10), document.Guid, "changed.pdf", 2);

            // The snip is on page 2 of three, and the mapping keeps only that page, under key 1.
            Assert.Equal(new Dictionary<int, int> { [1] = 2 }, document.GetSnipPageMapping(new List<Snip> { snip }, false));
        }

        [Fact]
        public void CompressPDF_KeepsAnImageOfAboutPrintResolution_AtItsSize()
        {
            // 400 pixels over 100 points is 288 pixels an inch.
            using var png = new MemoryStream();
            using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgb24>(400, 400))
            {
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, png);
            }
            var document = new PdfSharp.Pdf.PdfDocument();
            using (var graphics = PdfSharp.Drawing.XGraphics.FromPdfPage(document.AddPage()))
            {
                // The 400 by 400 pixel image is drawn 100 points square.
                graphics.DrawImage(PdfSharp.Drawing.XImage.FromStream(png), 100, 100, 100, 100);
            }
            string path = Path.Combine(Directory.CreateTempSubdirectory("qualezo-tests-").FullName, "scan.pdf");
            document.Save(path);

            BitMiracleCompression.CompressPDF(path, path + ".small.pdf");

            using var pdf = PdfDocument.Open(path + ".small.pdf");
            // The image still has 400 samples across after compression, so it was not scaled down.
            Assert.Equal(400, pdf.GetPage(1).GetImages().Single().WidthInSamples);
        }

        [Fact]
        public void CompressToStream_WritesACompressedDocumentIntoTheStream()
        {
            string path = QualeZoTestData.WriteTemp(TwoLines, "stream.pdf");
            using var output = new MemoryStream();

            // The stream returned is the same one that was passed in.
            Assert.Same(output, BitMiracleCompression.CompressToStream(output, path));

            using var pdf = PdfDocument.Open(output.ToArray());
            Assert.Contains("Public 99", pdf.GetPage(1).Text);
        }
    }
}
