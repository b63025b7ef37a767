using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using IxdeLia.AzureDocumentIntelligence.Models;

namespace IxdeLia.AzureDocumentIntelligence.Services
{
    public interface IAzureDocumentAnalysisService
    {
        /// <summary>
        /// Must be called before AnalyzeDocument; only the first call's settings are used.
        /// </summary>
        DocumentAnalysisClient GetAzureSdkClient(string key, string endpoint, int delay, int maxDelay, int retriesNumber);

        Task<AnalyzeResult> AnalyzeDocument(Stream file, ExtractModel extractModel, CancellationToken cancellationToken);
    }
}
