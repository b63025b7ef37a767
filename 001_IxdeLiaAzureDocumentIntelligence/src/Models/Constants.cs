namespace IxdeLia.AzureDocumentIntelligence.Models
{
    public static class Constants
    {
        /// <summary>
        /// Relative path, resolved against the HttpClient base address; the API version must match
        /// a version the service supports.
        /// </summary>
        public const string AzureServiceURL = "/formrecognizer/documentModels/prebuilt-read:analyze?api-version=2023-07-31";
    }
}
