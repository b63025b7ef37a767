using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using Azure.Core;
using IxdeLia.AzureDocumentIntelligence.Models;

namespace IxdeLia.AzureDocumentIntelligence.Services
{
    /// <summary>
    /// Wraps one lazily built SDK client; AnalyzeDocument needs GetAzureSdkClient to have run
    /// first, since SdkClient starts out null.
    /// </summary>
    public class AzureDocumentAnalysisService : IAzureDocumentAnalysisService
    {
        private DocumentAnalysisClient SdkClient { get; set; }

        /// <summary>
        /// Only the first call's arguments take effect; later calls return the cached client
        /// whatever key, endpoint or retry values they pass.
        /// </summary>
        public DocumentAnalysisClient GetAzureSdkClient(string key, string endpoint, int delay, int maxDelay, int retriesNumber)
        {
            if (SdkClient == null)
            {
                // Delay and maxDelay are in seconds, and fixed mode waits the same delay before
                // each retry, so delay 2 with 3 retries waits up to 6 seconds in total.
                DocumentAnalysisClientOptions options = new(DocumentAnalysisClientOptions.ServiceVersion.V2023_07_31)
                {
                    Retry = { Delay = TimeSpan.FromSeconds(delay), MaxDelay = TimeSpan.FromSeconds(maxDelay), MaxRetries = retriesNumber, Mode = RetryMode.Fixed },
                };
                var endpointUri = new Uri(endpoint);
                var credential = new AzureKeyCredential(key);
                SdkClient = new DocumentAnalysisClient(endpointUri, credential, options);
            }
            return SdkClient;
        }

        public async Task<AnalyzeResult> AnalyzeDocument(Stream file, ExtractModel extractModel, CancellationToken cancellationToken)
        {
            // WaitUntil.Completed makes the SDK poll until the operation ends, so the returned
            // Value is the finished result.
            return (await SdkClient.AnalyzeDocumentAsync(WaitUntil.Completed, extractModel.GetStringValue(), file, cancellationToken: cancellationToken)).Value;
        }
    }
}
