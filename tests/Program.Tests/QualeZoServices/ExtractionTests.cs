using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxdeLia.AzureDocumentIntelligence.Models;
using Program.Tests.Servers;
using QualeZo;
using QualeZo.Models;
using QualeZo.Models.Snips;
using QualeZo.Services;
using Xunit;

namespace Program.Tests.QualeZoServices
{
    /// <summary>
    /// Form extraction (AzureExtractionService) through 001's SDK client against the stand-in Document
    /// Intelligence: fields and tables become snips placed on the page in points.
    /// </summary>
    public class ExtractionTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer server;

        public ExtractionTests(StandInServer server)
        {
            this.server = server;
        }

        // Results are kept by document for the life of the process; each test uses its own name.
        private static List<Document> Documents(string name) => new()
        {
            new Document { FilePath = QualeZoTests.QualeZoTestData.WriteTemp(TestDocuments.TextPdf(), name), FileName = name },
        };

        [Fact]
        public async Task ExtractValuesFromDocumentAsync_Invoice_GivesFieldAndTableSnips()
        {
            List<Document> documents = Documents("invoice-extracted.pdf");

            List<DocumentExtractions> results = await AzureExtractionService.ExtractValuesFromDocumentAsync(documents, StandInServer.Key, server.BaseUrl, ExtractModel.Invoice, CancellationToken.None);

            DocumentExtractions extraction = Assert.Single(results);
            Assert.Same(documents[0], extraction.Document);
            AzureResultSnip field = Assert.Single(extraction.SnipsByField["InvoiceNumber"]);
            Assert.Equal(("INV-1001", 1, documents[0].Guid), (field.Text, field.PageNumber, field.DocumentId));
            // Snips are in PDF space (points from the bottom left): the line's baseline is at 720 pt.
            Assert.InRange(field.X1, 150, 300);
            Assert.InRange(field.Y1, 712, 724);
            var table = (AzureResultTableSnip)Assert.Single(extraction.SnipsByField["Table 1"]);
            Assert.Equal(new[] { 3, 3 }, new[] { table.CellValues.GetLength(0), table.CellValues.GetLength(1) });
            Assert.Equal("Pears", table.CellValues[2, 0]);
            // Row 0 is the header: a header line, then one row line between the two body rows.
            Assert.NotNull(table.HeadersSeparatorCoordinate);
            Assert.Equal((1, 2), (table.RowSeparators.Count, table.ColumnSeparators.Count));
        }

        [Fact]
        public async Task ExtractValuesFromDocumentAsync_TwoDocumentsWithOneFileName_GiveTheirOwnValues()
        {
            List<Document> first = Documents("invoice-same-name.pdf");
            byte[] secondPdf = QualeZoTests.QualeZoTestData.Pdf(new[] { (72.0, 72.0, "Invoice Number: INV-2002") });
            var second = new List<Document> { new Document { FilePath = QualeZoTests.QualeZoTestData.WriteTemp(secondPdf, "invoice-same-name.pdf"), FileName = "invoice-same-name.pdf" } };

            await AzureExtractionService.ExtractValuesFromDocumentAsync(first, StandInServer.Key, server.BaseUrl, ExtractModel.Invoice, CancellationToken.None);
            List<DocumentExtractions> results = await AzureExtractionService.ExtractValuesFromDocumentAsync(second, StandInServer.Key, server.BaseUrl, ExtractModel.Invoice, CancellationToken.None);

            Assert.Equal("INV-2002", Assert.Single(Assert.Single(results).SnipsByField["InvoiceNumber"]).Text);
        }

        [Fact]
        public void ExtractValuesFromDocument_WrongKey_GivesTheDocumentWithoutSnips()
        {
            List<Document> documents = Documents("invoice-refused.pdf");

            List<DocumentExtractions> results = AzureExtractionService.ExtractValuesFromDocument(documents, "wrong-key", server.BaseUrl, ExtractModel.Invoice, CancellationToken.None);

            Assert.Empty(Assert.Single(results).SnipsByField);
        }
    }
}
