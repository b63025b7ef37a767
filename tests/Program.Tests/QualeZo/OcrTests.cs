using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Program.Tests.Servers;
using QualeZo.Models.OCR;
using QualeZo.Resources;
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
            byte[] pdf = QualeZoTestData.Pdf(new[] { (100.0, 100.0, "Invoice 4711"), (100.0, 130.0, "Total 99.50") });

            OCRRequestResult result = await new AzureOcrClient(server.BaseUrl, StandInServer.Key, false, CancellationToken.None).PerformOCRRequest(pdf);

            Assert.Null(result.Error);
            string text = string.Join(" ", result.RawResults.SelectTokens("$..lines[*].text").Select(t => (string)t));
            Assert.Contains("Invoice 4711", text);
            Assert.Contains("Total 99.50", text);
        }

        [Fact]
        public async Task PerformOCRRequest_WrongKeyOrPlainHttp_GivesTheMatchingError()
        {
            byte[] pdf = QualeZoTestData.Pdf(new[] { (100.0, 100.0, "Invoice 4711") });

            OCRRequestResult wrongKey = await new AzureOcrClient(server.BaseUrl, "wrong-key", false, CancellationToken.None).PerformOCRRequest(pdf);
            OCRRequestResult http = await new AzureOcrClient(server.BaseUrl.Replace("https", "http"), StandInServer.Key, false, CancellationToken.None).PerformOCRRequest(pdf);

            Assert.Equal(CoreResources.OCR_IncorrectAzureKey, wrongKey.Error);
            Assert.Equal(CoreResources.OCR_EndpointOnHttpNotAllowed, http.Error);
        }
    }
}
