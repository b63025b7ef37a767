using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using IxdeLia.AzureDocumentIntelligence.Models;
using IxdeLia.AzureDocumentIntelligence.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Servers
{
    /// <summary>
    /// 001's JSON and SDK clients against the stand-in Document Intelligence of stubs/Servers.
    /// </summary>
    public class AzureDocumentIntelligenceTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer server;

        public AzureDocumentIntelligenceTests(StandInServer server)
        {
            this.server = server;
        }

        private static byte[] Pdf(bool scanned) => scanned ? TestDocuments.ScannedPdf() : TestDocuments.TextPdf();

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task JsonClient_Layout_GivesWordsLinesAndTablesOfTheTextLayerOrTheScan(bool scanned)
        {
            var service = new AzureDocumentIntelligenceService(server.BaseUrl, StandInServer.Key, CancellationToken.None);

            JToken json = await service.GetAnalyzeResultsJToken(Pdf(scanned), ExtractModel.Layout);

            var result = AzureDocumentIntelligenceService.DeserializeToResultModel(json).AnalyzeResult;
            Assert.Equal("prebuilt-layout", result.ModelId);
            var page = Assert.Single(result.Pages);
            // PDF pages are reported in inches: 612 / 72 = 8.5 and 792 / 72 = 11.
            Assert.Equal((8.5f, 11f, "inch"), (page.Width, page.Height, page.Unit));
            Assert.Contains(page.Lines, l => l.Content == "Invoice Number: INV-1001");
            var word = page.Words.Single(w => w.Content == "INV-1001");
            // A word's span indexes into the Content of the whole result.
            Assert.Equal(word.Content, result.Content.Substring(word.Span.Offset, word.Span.Length));
            // The baseline is at 72 pt (1 inch) from the top, the font 16 pt high.
            Assert.InRange(word.Polygon[1], 0.7f, 1.0f);
            // The polygon is four x,y pairs clockwise from the top left, so index 1 is the top y
            // and index 5 the bottom-right y, just under the 1-inch baseline.
            Assert.InRange(word.Polygon[5], 0.95f, 1.15f);
            var table = (JObject)Assert.Single(json["analyzeResult"]["tables"]);
            Assert.Equal((3, 3), ((int)table["rowCount"], (int)table["columnCount"]));
            // Row 0 is the header, so row 2, column 2 is the price of the last item row.
            Assert.Equal("30.00", (string)table["cells"].Single(c => (int)c["rowIndex"] == 2 && (int)c["columnIndex"] == 2)["content"]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task SdkClient_Invoice_GivesFieldsAndTables(bool scanned)
        {
            var service = new AzureDocumentIntelligenceService(server.BaseUrl, StandInServer.Key, CancellationToken.None);

            var result = await service.GetAnalyzeResultsAzureObject(new MemoryStream(Pdf(scanned)), ExtractModel.Invoice);

            Assert.Equal("prebuilt-invoice", result.ModelId);
            var field = result.Documents[0].Fields["InvoiceNumber"];
            Assert.Equal(("INV-1001", 1), (field.Content, field.BoundingRegions[0].PageNumber));
            Assert.Equal(new[] { "Apples", "3", "4.50" }, result.Pages[0].Lines.Skip(5).Take(3).Select(l => l.Content));
            Assert.Equal(new[] { "Invoice", "Number:", "INV-1001" }, result.Pages[0].Lines[0].GetWords().Select(w => w.Content));
            var table = Assert.Single(result.Tables);
            Assert.Equal("Pears", table.Cells.Single(c => c.RowIndex == 2 && c.ColumnIndex == 0).Content);
        }

        [Fact]
        public async Task AnalysisService_TableModelThroughTheCachedClient_GivesTheTable()
        {
            var service = new AzureDocumentAnalysisService();
            // The client is created here once, and AnalyzeDocument below uses it without being
            // given a key or an endpoint.
            service.GetAzureSdkClient(StandInServer.Key, server.BaseUrl, 1, 2, 1);

            var result = await service.AnalyzeDocument(new MemoryStream(TestDocuments.TextPdf()), ExtractModel.Layout, CancellationToken.None);

            // The 3 by 3 table gives 9 cells. The layout model returns no documents.
            Assert.Equal(9, Assert.Single(result.Tables).Cells.Count);
            Assert.Empty(result.Documents);
        }

        [Fact]
        public async Task WrongKey_IsRefusedToBothClients()
        {
            var json = new AzureDocumentIntelligenceService(server.BaseUrl, "wrong-key", CancellationToken.None);
            var sdk = new AzureDocumentAnalysisService();
            sdk.GetAzureSdkClient("wrong-key", server.BaseUrl, 0, 0, 0);

            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => json.GetAnalyzeResultsJToken(TestDocuments.TextPdf(), ExtractModel.Read));
            // The two clients report the same refusal differently: the JSON client throws
            // UnauthorizedAccessException, while the SDK throws RequestFailedException carrying
            // status 401.
            var error = await Assert.ThrowsAsync<RequestFailedException>(() => sdk.AnalyzeDocument(new MemoryStream(TestDocuments.TextPdf()), ExtractModel.Read, CancellationToken.None));
            Assert.Equal(401, error.Status);
        }

        [Fact]
        public async Task JsonClient_RefusesAPlainHttpEndpointAndReportsContentTheServiceRejects()
        {
            var plain = new AzureDocumentIntelligenceService(server.BaseUrl.Replace("https://", "http://"), StandInServer.Key, CancellationToken.None);
            var service = new AzureDocumentIntelligenceService(server.BaseUrl, StandInServer.Key, CancellationToken.None);

            // A plain HTTP endpoint is refused with FormatException.
            await Assert.ThrowsAsync<FormatException>(() => plain.GetAnalyzeResultsJToken(TestDocuments.TextPdf(), ExtractModel.Read));
            // Content the service rejects surfaces as HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => service.GetAnalyzeResultsJToken(new byte[] { 1, 2, 3, 4, 5 }, ExtractModel.Read));
        }
    }
}
