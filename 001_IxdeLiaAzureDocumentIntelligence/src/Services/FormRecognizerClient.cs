using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.AI.FormRecognizer.DocumentAnalysis;
using IxdeLia.AzureDocumentIntelligence.Models;

namespace IxdeLia.AzureDocumentIntelligence.Services
{
    /// <summary>
    /// Thin wrapper over the SDK client with default options, so retries follow the SDK defaults
    /// and not the settings in AzureDocumentAnalysisService.
    /// </summary>
    internal class FormRecognizerClient
    {
        private readonly DocumentAnalysisClient client;

        public FormRecognizerClient(string baseUrl, string key)
        {
            var endpoint = new Uri(baseUrl);

            var credential = new AzureKeyCredential(key);
            client = new DocumentAnalysisClient(endpoint, credential);
        }

        public async Task<AnalyzeResult> AnalyzeDocumentAsync(Stream stream, ExtractModel model, CancellationToken cancellationToken)
        {
            // Throws if the enum member has no StringValue attribute, as with None.
            var modelType = model.GetStringValue();
            return (await client.AnalyzeDocumentAsync(WaitUntil.Completed, modelType, stream, cancellationToken: cancellationToken)).Value;
        }
    }
}
