namespace IxdeLia.AzureDocumentIntelligence.Services
{
    using System.IO;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Azure.AI.FormRecognizer.DocumentAnalysis;
    using IxdeLia.AzureDocumentIntelligence.Models;
    using IxdeLia.AzureDocumentIntelligence.Models.Result;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Offers two routes to the same service: raw JSON over a hand-built HttpClient, or typed
    /// results through the SDK client.
    /// </summary>
    public class AzureDocumentIntelligenceService : IAzureDocumentIntelligenceService
    {
        private readonly CancellationToken cancellationToken;

        private const string requestHeaderSubscriptionKey = "Ocp-Apim-Subscription-Key";

        /// <summary>
        /// One hour, so long polling runs are not cut off by the HttpClient default timeout.
        /// </summary>
        private readonly System.TimeSpan clienTimeOut = new System.TimeSpan(1, 0, 0);

        private readonly FormRecognizerJsonClient formRecognizerJsonClient;

        private readonly FormRecognizerClient formRecognizerClient;

        /// <summary>
        /// The token given here is kept and used for every later call; individual calls cannot pass
        /// their own.
        /// </summary>
        public AzureDocumentIntelligenceService(string baseUrl, string key, CancellationToken cancellationToken)
        {
            var httpClient = GetHttpClient(baseUrl, key);
            formRecognizerJsonClient = new FormRecognizerJsonClient(httpClient, cancellationToken);
            formRecognizerClient = new FormRecognizerClient(baseUrl, key);
            this.cancellationToken = cancellationToken;
        }

        public async Task<JToken> GetAnalyzeResultsJToken(byte[] byteData, ExtractModel model)
        {
            return await formRecognizerJsonClient.GetReadAnalyzeResults(byteData, model);
        }

        public async Task<Azure.AI.FormRecognizer.DocumentAnalysis.AnalyzeResult> GetAnalyzeResultsAzureObject(Stream stream, ExtractModel model)
        {
            return await formRecognizerClient.AnalyzeDocumentAsync(stream, model, cancellationToken);
        }

        /// <summary>
        /// Maps the raw JSON from GetAnalyzeResultsJToken onto the local result models; a JSON null
        /// gives null and ends in InvalidOperationException.
        /// </summary>
        public static AnalyzeDocumentResult DeserializeToResultModel(JToken jsonResult)
        {
            var result = JsonConvert.DeserializeObject<AnalyzeDocumentResult>(jsonResult.ToString());
            return result ?? throw new System.InvalidOperationException("Can not cast jsonResult to AnalyzeDocumentResult");
        }

        /// <summary>
        /// The subscription key goes in a default header, so it is sent with every request, the
        /// polling GETs included.
        /// </summary>
        private HttpClient GetHttpClient(string baseUrl, string key)
        {
            var httpClientHandler = new HttpClientHandler
            {
                UseDefaultCredentials = true,
            };

            return new HttpClient(httpClientHandler)
            {
                Timeout = clienTimeOut,
                DefaultRequestHeaders =
                {
                    { requestHeaderSubscriptionKey, key },
                },
                BaseAddress = new System.Uri(baseUrl),
            };
        }
    }
}
