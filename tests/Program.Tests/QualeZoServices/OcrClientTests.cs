using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using Newtonsoft.Json.Linq;
using Program.Tests.Servers;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.OCR;
using QualeZo.Resources;
using QualeZo.Services;
using QualeZo.Services.Api;
using QualeZo.Services.AzureTools;
using Xunit;

namespace Program.Tests.QualeZoServices
{
    /// <summary>
    /// A fact that runs only on Windows: System.Drawing's Bitmap, which the code under test renders into,
    /// throws on other systems under .NET 10.
    /// </summary>
    public sealed class WindowsFactAttribute : FactAttribute
    {
        public WindowsFactAttribute()
        {
            // xUnit reads Skip after constructing the attribute, so on other systems these tests
            // are reported as skipped instead of failing.
            if (!OperatingSystem.IsWindows())
            {
                Skip = "System.Drawing.Bitmap works only on Windows under .NET 10.";
            }
        }
    }

    /// <summary>
    /// The OCR clients of 006 that are not the Read client, against the stand-in Azure services, joined
    /// as OcrService (008) joins them: request map, client, finished-request handling, mapper, indexing.
    /// </summary>
    public class OcrClientTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer server;

        public OcrClientTests(StandInServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Documents are opened by path, so the PDF bytes are written to a temp file first.
        /// </summary>
        private static Document NewDocument(byte[] pdf, string name) =>
            new Document { FilePath = QualeZoTests.QualeZoTestData.WriteTemp(pdf, name), FileName = name };

        [WindowsFact]
        public async Task NonLatinClient_OcrOfThePageImage_GivesReadApiLinesInPagePoints()
        {
            var client = new AzureNonLatinOcrClient(new NonLatinToVisionOcrCoordinateConverter(), server.BaseUrl, StandInServer.Key, false, CancellationToken.None);

            OCRRequestResult result = await client.PerformOCRRequest(TestDocuments.TextPdf());

            Assert.Null(result.Error);
            JToken page = Assert.Single(result.RawResults["analyzeResult"]["readResults"]);
            // TextPdf's page is 612 by 792 pt; the ranges allow 7 pt either way for the converted
            // result.
            Assert.InRange((float)page["width"], 605, 619);
            Assert.InRange((float)page["height"], 785, 799);
            JToken word = page.SelectTokens("lines[*].words[*]").First(w => (string)w["text"] == "INV-1001");
            // "INV-1001" follows "Invoice Number: " at 16 pt from x 72, which puts it past x 150.
            // Its baseline is 792 − 720 = 72 pt from the top, so its top falls between 50 and 85.
            Assert.InRange((float)word["boundingBox"][0], 150, 300);
            Assert.InRange((float)word["boundingBox"][1], 50, 85);
        }

        [Theory]
        [InlineData(EngineType.AzureDocumentIntelligenceOCR)]
        [InlineData(EngineType.AzureOCR)]
        public async Task OcrOfAScannedPdf_MappedByEngine_GivesIndexedOcrPages(EngineType engine)
        {
            Document document = NewDocument(TestDocuments.ScannedPdf(), "scan-" + engine + ".pdf");
            // With the default size limit, this one-page scan fits in a single request, as
            // Assert.Single below requires.
            using var mapping = new OCRDocumentsMapping(_ => { });
            mapping.EnqueueDocumentForProcessing(document);
            mapping.SignalDoneIngesting();
            Assert.True(mapping.DoneProcessingEvent.WaitOne(TimeSpan.FromSeconds(60)));
            AzureOcrClientBase client = engine == EngineType.AzureOCR
                ? new AzureOcrClient(server.BaseUrl, StandInServer.Key, false, CancellationToken.None)
                : new AzureDocumentIntelligenceOCRClient(server.BaseUrl, StandInServer.Key, CancellationToken.None);
            // HandleFinishedRequest takes the finished task, the list of running tasks, and one
            // raw-result slot per request.
            var running = new List<Task> { client.PerformOCRRequest(Assert.Single(mapping.GetDocumentsBinary())) };
            var rawResults = new JToken[1];
            string error = null;

            // WhenAny over a single task returns that task once it has finished. The error stays
            // null when the request succeeds.
            client.HandleFinishedRequest(await Task.WhenAny(running), rawResults, running, ref error);
            // The request map ties each raw result back to its document and page.
            var pages = AzureOCRResultMapperService.GetWordsByDocumentFromAzureJson(mapping.GetRequestMap(), rawResults, engine);
            // en-US reads "30.00" as the amount 30, the key of GetAmounts below.
            var controller = new IndexController(CultureInfo.GetCultureInfo("en-US"), CultureInfo.GetCultureInfo("en-US"));
            controller.IndexOcrResults(pages, CancellationToken.None);

            Assert.Null(error);
            IAzurePage page = Assert.Single(pages[document]);
            Assert.Contains(page.Lines, l => l.Select(w => w.Text).SequenceEqual(new[] { "Invoice", "Number:", "INV-1001" }));
            Assert.Equal(DocumentOCRState.IxdeLiaOcr, document.OCRState);
            // "30.00" is written at x 412 pt with its baseline 560 pt above the bottom of the 792 pt page.
            IndexedLocation amount = Assert.Single(controller.GetAmounts(document)[30m]);
            Assert.Equal(1, amount.PageNumber);
            Assert.InRange(amount.Left, 400, 425);
            // 792 − 560 = 232 pt from the top at the baseline; with 16 pt text, the word's top
            // lies between 200 and 235.
            Assert.InRange(amount.Top, 200, 235);
        }

        [Fact]
        public async Task DocumentIntelligenceClient_WrongKeyPlainHttpOrRejectedContent_GivesTheMatchingError()
        {
            byte[] pdf = TestDocuments.TextPdf();

            OCRRequestResult wrongKey = await new AzureDocumentIntelligenceOCRClient(server.BaseUrl, "wrong-key", CancellationToken.None).PerformOCRRequest(pdf);
            OCRRequestResult http = await new AzureDocumentIntelligenceOCRClient(server.BaseUrl.Replace("https://", "http://"), StandInServer.Key, CancellationToken.None).PerformOCRRequest(pdf);
            // Three bytes are no PDF. The rejection comes back as OCR_EndpointUnreachable, the
            // same error as a server that cannot be reached.
            OCRRequestResult rejected = await new AzureDocumentIntelligenceOCRClient(server.BaseUrl, StandInServer.Key, CancellationToken.None).PerformOCRRequest(new byte[] { 1, 2, 3 });

            Assert.Equal(CoreResources.OCR_IncorrectAzureKey, wrongKey.Error);
            Assert.Equal(CoreResources.OCR_EndpointOnHttpNotAllowed, http.Error);
            Assert.Equal(CoreResources.OCR_EndpointUnreachable, rejected.Error);
        }
    }
}
