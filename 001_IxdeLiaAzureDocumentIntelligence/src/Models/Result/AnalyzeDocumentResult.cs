using Newtonsoft.Json;

namespace IxdeLia.AzureDocumentIntelligence.Models.Result
{
    using IxdeLia.AzureDocumentIntelligence.Models.Errors;

    /// <summary>
    /// Top-level shape of a polled operation response; Error is filled only when the service
    /// reports one.
    /// </summary>
    public class AnalyzeDocumentResult
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("error")]
        public Error Error { get; set; }

        [JsonProperty("analyzeResult")]
        public AnalyzeResult AnalyzeResult { get; set; }
    }
}
