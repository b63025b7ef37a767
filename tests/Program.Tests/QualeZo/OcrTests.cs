using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Program.Tests.Servers;
using QualeZo.Models;
using QualeZo.Models.OCR;
using QualeZo.Resources;
using QualeZo.Services;
using QualeZo.Services.Api;
using Xunit;

namespace Program.Tests.QualeZoTests
{
    /// <summary>
    /// The Read OCR client against the stand-in Computer Vision service of this machine.
    /// </summary>
    public class OcrTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer server;

        public OcrTests(StandInServer server)
        {
            this.server = server;
        }

        [Fact]
        public async Task PerformOCRRequest_ReturnsTheLinesOfThePdf()
        {
            // The two lines are 30 pt apart on one page, so the Read result is expected to keep
            // each string together as one line text.
            byte[] pdf = QualeZoTestData.Pdf(new[] { (100.0, 100.0, "Invoice 4711"), (100.0, 130.0, "Total 99.50") });

            OCRRequestResult result = await new AzureOcrClient(server.BaseUrl, StandInServer.Key, false, CancellationToken.None).PerformOCRRequest(pdf);

            Assert.Null(result.Error);
            // The path "$..lines[*].text" collects line texts at any depth, so the assertions do
            // not depend on how pages are nested in the response.
            string text = string.Join(" ", result.RawResults.SelectTokens("$..lines[*].text").Select(t => (string)t));
            Assert.Contains("Invoice 4711", text);
            Assert.Contains("Total 99.50", text);
        }

        [Fact]
        public async Task PerformOCRRequest_WrongKeyOrPlainHttp_GivesTheMatchingError()
        {
            byte[] pdf = QualeZoTestData.Pdf(new[] { (100.0, 100.0, "Invoice 4711") });

            OCRRequestResult wrongKey = await new AzureOcrClient(server.BaseUrl, "wrong-key", false, CancellationToken.None).PerformOCRRequest(pdf);
            // Only the scheme differs from the working client, so the expected error has to come
            // from the scheme rather than from an unreachable endpoint.
            OCRRequestResult http = await new AzureOcrClient(server.BaseUrl.Replace("https", "http"), StandInServer.Key, false, CancellationToken.None).PerformOCRRequest(pdf);

            Assert.Equal(CoreResources.OCR_IncorrectAzureKey, wrongKey.Error);
            Assert.Equal(CoreResources.OCR_EndpointOnHttpNotAllowed, http.Error);
        }

        [Fact]
        public void OCRDocumentsMapping_PagesOverTheSizeLimit_AreEachSentOnceUnderTheirOwnNumber()
        {
            // Pages 1 and 2 carry 60 lines of text each, pages 3 to 6 one line, so the even share
            // per page underestimates the first pages and a request of several pages goes over the limit.
            var pages = Enumerable.Range(1, 6).Select(n => new[] { (100.0, 50.0, $"Marker{n}") }
                .Concat(Enumerable.Range(0, n <= 2 ? 60 : 0).Select(i => (100.0, 70.0 + 12 * i, System.Guid.NewGuid().ToString())))
                .ToArray()).ToArray();
            var document = new Document { FilePath = QualeZoTestData.WriteTemp(QualeZoTestData.Pdf(pages), "large.pdf"), FileName = "large.pdf" };
            // The size limit is small enough that the six pages cannot go in one request, and the
            // assertion on Length checks this.
            using var mapping = new OCRDocumentsMapping(_ => { }, _maxDocumentSizeMB: 0.007);
            mapping.EnqueueDocumentForProcessing(document);
            mapping.SignalDoneIngesting();
            // WaitOne returns false on timeout, so the test fails there instead of reading a
            // partly filled mapping.
            Assert.True(mapping.DoneProcessingEvent.WaitOne(System.TimeSpan.FromSeconds(60)));

            var sent = new List<int>();
            for (int request = 0; request < mapping.Length; request++)
            {
                using var pdf = UglyToad.PdfPig.PdfDocument.Open(mapping.GetDocumentsBinary()[request]);
                OCRDocumentMap[] map = mapping.GetOCRDocumentMapsForRequest(request);
                // The map is indexed by the page number of the request PDF, starting at 1, so its
                // non-null entries must equal that PDF's page count.
                Assert.Equal(pdf.NumberOfPages, map.Count(m => m != null));
                for (int page = 1; page <= pdf.NumberOfPages; page++)
                {
                    // Each marker names its source page, which ties every sent page to the page
                    // number the map gives it.
                    Assert.Contains($"Marker{map[page].Page}", pdf.GetPage(page).Text);
                    sent.Add(map[page].Page);
                }
            }
            Assert.True(mapping.Length > 1);
            // The list checks both order and count: every source page is sent exactly once, in
            // source order.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, sent);
        }
    }
}
