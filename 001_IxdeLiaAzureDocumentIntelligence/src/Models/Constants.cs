namespace IxdeLia.AzureDocumentIntelligence.Models
{
    public static class Constants
    {
        /// <summary>
        /// Relative path, resolved against the HttpClient base address, with {0} for the model id;
        /// the API version must match a version the service supports.
        /// </summary>
        public const string AzureServiceURL = "/formrecognizer/documentModels/{0}:analyze?api-version=2023-07-31";
    }
}
