namespace IxdeLia.AzureDocumentIntelligence.Services
{
    using System.IO;
    using System.Threading.Tasks;
    using Azure.AI.FormRecognizer.DocumentAnalysis;
    using IxdeLia.AzureDocumentIntelligence.Models;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Both methods use the cancellation token fixed when the service was constructed.
    /// </summary>
    public interface IAzureDocumentIntelligenceService
    {
        /// <summary>
        /// Analyzes the document using the specified bytes.
        /// </summary>
        /// <param name="byteData">The document bytes.</param>
        /// <param name="model">The extraction model.</param>
        /// <returns>
        /// The results.
        /// </returns>
        Task<JToken> GetAnalyzeResultsJToken(byte[] byteData, ExtractModel model);

        /// <summary>
        /// Analyzes the document using the specified Stream.
        /// </summary>
        /// <param name="stream">The document Stream.</param>
        /// <param name="model">The extraction model.</param>
        /// <returns>
        /// The results.
        /// </returns>
        Task<AnalyzeResult> GetAnalyzeResultsAzureObject(Stream stream, ExtractModel model);
    }
}
