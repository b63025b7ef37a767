/*
 * Runs a scanned PDF through Document Intelligence OCR and sends metrics, both against the
 * StandInServer that xUnit creates once for the class and passes to the constructor. The first
 * test wraps AzureTableRecognitionOcrService in a nested IOcrProvider pointed at the server's URL
 * and key, and hands it to ReviewChain, whose document processing then reads and indexes the scan.
 * The second test wires the licence service, the API wrapper and the metrics API to the same
 * server, logs two metrics and cancels the aggregator's token so they are posted. It then polls
 * the server until the metrics appear.
 */
using Program.Tests.QualeZoTests;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxdeLia.AzureDocumentIntelligence.Services;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using ObreLix.Models.DataStorage.Enums;
using ObreLix.Models.Settings.OCR;
using ObreLix.Services;
using ObreLix.Services.OCR;
using Program.Tests.Servers;
using QualeZo.Models.Settings;
using QualeZo.Services;
using QualeZo.Services.Api;
using QualeZo.Services.IsolatedStorage;
using Xunit;

namespace Program.Tests.ObreLixReview
{
    /// <summary>
    /// OCR of a scanned statement and metrics, against the stand-in server. The OCR engine is picked by
    /// OcrProvider from the licence, which the stand-in never grants; here the Document Intelligence engine
    /// is built as OcrProvider builds it (OcrService, the Vision engine, holds a WPF-bound IWindowService).
    /// </summary>
    public class StandInServerTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer server;

        public StandInServerTests(StandInServer server)
        {
            this.server = server;
        }

        /// <summary>OcrProvider's choice for a Document Intelligence licence, with the endpoint and key given.</summary>
        private sealed class DocumentIntelligenceEngine : IOcrProvider
        {
            public DocumentIntelligenceEngine(string endpoint)
            {
                Settings = new DocumentIntelligenceOcrSettings(true, endpoint, StandInServer.Key);
                // Retry count and both delays are set to 1 to keep any retrying by the OCR service
                // short.
                Service = new AzureTableRecognitionOcrService(Settings, new AzureDocumentAnalysisService(), new ReviewChain.NoLog(), Options.Create(new AzureDocumentIntelligenceSettings { RetryCount = 1, Delay = 1, MaxDelay = 1 }));
            }

            public IOcrSettings Settings { get; }

            public IOcrService Service { get; }

            public OcrType OcrType => OcrType.DocumentIntelligence;
        }


        [Fact]
        public async Task ScannedStatement_IsReadThroughDocumentIntelligenceAndIndexed()
        {
            using var chain = new ReviewChain(ocr: new DocumentIntelligenceEngine(server.BaseUrl));
            // Creates and selects a project first, as CreateProjectAsync does before it adds a
            // document.
            await chain.InitProjectAsync("Scan");

            var document = await chain.AddDocumentAsync(TestDocuments.ScannedPdf(), "scan.pdf", runOcr: true);

            Assert.Equal(OcrType.DocumentIntelligence, document.OcrType);
            // Amount keys are decimals, and 4.50m equals 4.5m with the same hash, so the check
            // holds whatever scale the OCR text gave.
            var amounts = document.Indexes.AmountIndex.Index.Keys.ToList();
            Assert.Contains(4.50m, amounts);
            Assert.Contains(30m, amounts);
        }

        [Fact]
        public async Task Metrics_LoggedInReview_AreRecordedByTheServer()
        {
            var license = new PribevioLicenseService("1.0", new ApiService(server.BaseUrl), new MemoryStorage(), new FileService());
            var wrapper = new ApiWrapper(license, new IxdeLiaHttpClientFactory().Create(server.BaseUrl));
            using var shutdown = new CancellationTokenSource();
            using var chain = new ReviewChain(new IxdeLiaApiService(wrapper, license, new TemplateApiService(wrapper)), metricsToken: shutdown.Token);
            chain.MetricLogger.Disabled = false;

            chain.MetricLogger.LogReviewItemCreated(3);
            chain.MetricLogger.LogExport();
            // The aggregator posts every five minutes, and at once when the program stops collecting.
            await Task.Delay(300);
            shutdown.Cancel();

            using var client = new HttpClient();
            // Polls up to 100 times, 100 ms apart (about ten seconds), until the server's metrics
            // list names the created item. If it never does, the dictionary lookup below throws
            // for the missing key.
            for (int i = 0; i < 100 && !(await client.GetStringAsync(server.BaseUrl + "/metrics/api/metrics")).Contains("REVIEW_ITEM_CREATED"); i++)
            {
                await Task.Delay(100);
            }
            // Flattens the metrics of every posted entry, and their values objects, into one
            // name-to-count map. A name posted in two entries would make ToDictionary throw on the
            // duplicate key.
            var values = JArray.Parse(await client.GetStringAsync(server.BaseUrl + "/metrics/api/metrics")).SelectMany(m => m["metrics"]).SelectMany(m => ((JObject)m["values"]).Properties()).ToDictionary(p => p.Name, p => (int)p.Value);
            // The 3 matches the count passed to LogReviewItemCreated, and the 1 matches the single
            // LogExport call.
            Assert.Equal(3, values["FINANCIAL_STATEMENT_SUITE_REVIEW_ITEM_CREATED"]);
            Assert.Equal(1, values["FINANCIAL_STATEMENT_SUITE_EXPORT"]);
        }
    }
}
