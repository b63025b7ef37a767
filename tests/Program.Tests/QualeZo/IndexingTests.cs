using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using Xunit;

namespace Program.Tests.QualeZoTests
{
    public class IndexingTests
    {
        [Fact]
        public void IndexDocument_FindsAnAmountAtItsPlaceOnThePage()
        {
            string path = QualeZoTestData.WriteTemp(QualeZoTestData.Pdf(new[]
            {
                (100.0, 100.0, "Revenue 1,234.56"),
                (100.0, 130.0, "Date 31/12/2023"),
            }), "statement.pdf");
            var document = new Document { FilePath = path, FileName = "statement.pdf" };
            var controller = new IndexController(CultureInfo.GetCultureInfo("en-GB"), CultureInfo.GetCultureInfo("en-GB"));

            controller.IndexDocument(document, CancellationToken.None);

            Assert.True(document.IsIndexed);
            Assert.Equal(DocumentOCRState.ExternalOcr, document.OCRState);
            // en-GB reads the comma in "1,234.56" as a group separator, which gives the key
            // 1234.56.
            IndexedLocation amount = Assert.Single(controller.GetAmounts(document)[1234.56m]);
            Assert.Equal(1, amount.PageNumber);
            // These are ranges because the amount sits after "Revenue " from x 100, and its exact
            // position depends on the glyph widths in the generated PDF.
            Assert.InRange(amount.Left, 140, 160);
            Assert.InRange(amount.Top, 95, 112);
            // The full-string index keys are lower case, so "Revenue" is found as "revenue".
            Assert.Contains(controller.FullStringIndex.Keys, key => key.Contains("revenue"));
        }

        [Fact]
        public void IndexDocument_RetriedAfterTheFileWasMissing_IndexesTheDocument()
        {
            string path = QualeZoTestData.WriteTemp(QualeZoTestData.Pdf(new[] { (100.0, 100.0, "Revenue 1,234.56") }), "late.pdf");
            // The bytes are kept and the file is deleted, so the first attempt fails. Restoring
            // the same bytes shows that a failed attempt does not stop a later one.
            byte[] content = File.ReadAllBytes(path);
            File.Delete(path);
            var document = new Document { FilePath = path, FileName = "late.pdf" };
            var controller = new IndexController(CultureInfo.GetCultureInfo("en-GB"), CultureInfo.GetCultureInfo("en-GB"), useNewIndexerCodeToggle: true);
            Assert.ThrowsAny<Exception>(() => controller.IndexDocument(document, CancellationToken.None));
            File.WriteAllBytes(path, content);

            controller.IndexDocument(document, CancellationToken.None);

            Assert.True(document.IsIndexed);
            Assert.Single(controller.GetAmounts(document)[1234.56m]);
        }

        [Fact]
        public void IndexDocument_PdfWithoutText_LeavesTheDocumentWithoutText()
        {
            // With no text items the page has no text at all.
            string path = QualeZoTestData.WriteTemp(QualeZoTestData.Pdf(new (double, double, string)[0]), "empty.pdf");
            var document = new Document { FilePath = path, FileName = "empty.pdf" };
            var controller = new IndexController(CultureInfo.InvariantCulture, CultureInfo.InvariantCulture);

            controller.IndexDocument(document, CancellationToken.None);

            Assert.Equal(DocumentOCRState.NoText, document.OCRState);
            Assert.Empty(controller.GetAmounts(document));
        }
    }
}
