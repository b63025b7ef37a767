using Program.Tests.QualeZoTests;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Program.Tests.Servers;
using QualeZo.Metrics;
using QualeZo.Services;
using QualeZo.Services.Api;
using QualeZo.Services.Api.Models;
using QualeZo.Services.IsolatedStorage;
using QualeZo.Services.License;
using Xunit;
using HttpRequest = QualeZo.Services.Api.Models.HttpRequest;

namespace Program.Tests.QualeZoServices
{
    /// <summary>
    /// IxdeLiaApiService and TemplateApiService built as 008's AppHostProvider builds them (company
    /// licence, ApiWrapper over IxdeLiaHttpClientFactory), against the stand-in admin API.
    /// </summary>
    public class AdminApiTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer server;

        public AdminApiTests(StandInServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// The company licence service of the program, with no licence file: tests make no licence.
        /// </summary>
        private sealed class NoFileLicenseService : LicenseService
        {
            public NoFileLicenseService(string apiUrl) : base("1.0", new ApiService(apiUrl), new MemoryStorage(), new FileService())
            {
            }

            /// <summary>
            /// A fresh random name under the temp folder has no file there, so the service runs
            /// without a licence.
            /// </summary>
            protected override string GetLicensePath() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }


        /// <summary>
        /// IxdeLiaApiService as the program registers it for the company licence.
        /// </summary>
        private static IxdeLiaApiService Api(string apiUrl)
        {
            // The wrapper and the API service get the same licence instance.
            var license = new NoFileLicenseService(apiUrl);
            var wrapper = new ApiWrapper(license, new IxdeLiaHttpClientFactory().Create(apiUrl));
            return new IxdeLiaApiService(wrapper, license, new TemplateApiService(wrapper));
        }

        [Fact]
        public async Task SendMetricsJson_PostsTheMetricsTheServerKeeps()
        {
            // A random session id picks out this test's record among metrics posted by other tests
            // on the shared server.
            string session = Guid.NewGuid().ToString();
            var request = new MetricsRequest
            {
                version = "1.0",
                sessionId = session,
                metrics = new List<MetricForRequest> { new() { timestamp = 1700000000, workbookId = "book-1", values = new() { ["Tickmarks"] = 3 } } },
            };

            Assert.True(await Api(server.BaseUrl).SendMetricsJson(request, CancellationToken.None));

            using var client = new HttpClient();
            // Single also proves the post was kept exactly once.
            JToken kept = JArray.Parse(await client.GetStringAsync(server.BaseUrl + "/metrics/api/metrics")).Single(m => (string)m["sessionId"] == session);
            Assert.Equal(("book-1", 3), ((string)kept["metrics"][0]["workbookId"], (int)kept["metrics"][0]["values"]["Tickmarks"]));
        }

        [Fact]
        public async Task SendMetricsJson_NoServer_IsFalse()
        {
            // Nothing answers on port 1 of the loopback, and the failure comes back as false
            // rather than an exception.
            Assert.False(await Api("https://127.0.0.1:1").SendMetricsJson(new MetricsRequest { metrics = new List<MetricForRequest>() }, CancellationToken.None));
        }

        [Fact]
        public async Task TestLicense_RefusedByTheServer_IsInvalid()
        {
            // A refused licence comes back as the string "License Invalid", not as an exception.
            Assert.Equal("License Invalid", await Api(server.BaseUrl).TestLicense("{\"company\":\"Acme\"}", CancellationToken.None));
        }

        [Fact]
        public async Task Templates_ThroughTheProgramsWrapperWithoutLicence_AreRefused()
        {
            IxdeLiaApiService api = Api(server.BaseUrl);

            // With no licence, the wrapper refuses both template kinds with
            // UnauthorizedAccessException.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => api.GetFormExtractionTemplates(CancellationToken.None));
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => api.GetDocumentMatchingTemplates(CancellationToken.None));
        }
    }
}
