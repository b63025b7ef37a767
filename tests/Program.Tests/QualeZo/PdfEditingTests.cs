using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using QualeZo.BitMiracle;
using UglyToad.PdfPig;
using Xunit;

namespace Program.Tests.QualeZoTests
{
    public class PdfEditingTests
    {
        /// <summary>
        /// The two lines are 200 apart, so a rectangle around one of them cannot reach the other.
        /// </summary>
        private static readonly byte[] TwoLines = QualeZoTestData.Pdf(new[] { (100.0, 100.0, "Secret 1234"), (100.0, 300.0, "Public 99") });

        private static string Text(string path)
        {
            using var pdf = PdfDocument.Open(path);
            return string.Join(" ", pdf.GetPages().Select(p => p.Text));
        }

        [Fact]
        public void RedactPdf_RemovesTheTextInTheAreaAndKeepsTheRest()
        {
            string path = QualeZoTestData.WriteTemp(TwoLines, "redact.pdf");

            // The only page is addressed by key 0. The rectangle runs from 90 to 290 across and
            // from 95 to 115 down, so it covers the line at (100, 100) and not the one at y 300.
            BitMiracleEditing.RedactPdf(path, new Dictionary<int, List<RectangleF>> { [0] = new List<RectangleF> { new RectangleF(90, 95, 200, 20) } });

            string text = Text(path);
            // Both words are checked, because a partial redaction could leave either one behind.
            Assert.DoesNotContain("Secret", text);
            Assert.DoesNotContain("1234", text);
            Assert.Contains("Public", text);
        }

        [Fact]
        public void CompressPDF_AndCopyPdf_KeepTheText()
        {
            string path = QualeZoTestData.WriteTemp(TwoLines, "source.pdf");

            // The compressed output goes to its own file, and the copy is made from that output,
            // so one chain checks both operations.
            BitMiracleCompression.CompressPDF(path, path + ".small.pdf");
            BitMiracleEditing.CopyPdf(path + ".small.pdf", path + ".copy.pdf", null);

            Assert.Contains("Secret 1234", Text(path + ".small.pdf"));
            Assert.Contains("Public 99", Text(path + ".copy.pdf"));
        }

        [Fact]
        public void CompressToStream_WritesACompressedDocumentIntoTheStream()
        {
            string path = QualeZoTestData.WriteTemp(TwoLines, "stream.pdf");
            using var output = new MemoryStream();

            // CompressToStream hands back the same stream it was given.
            Assert.Same(output, BitMiracleCompression.CompressToStream(output, path));

            // ToArray returns the whole buffer whatever the stream's Position is, so no rewind is
            // needed.
            using var pdf = PdfDocument.Open(output.ToArray());
            Assert.Contains("Public 99", pdf.GetPage(1).Text);
        }
    }
}
