namespace IxdeLia.AzureDocumentIntelligence.Models
{
    /// <summary>
    /// Holds 429 because .NET Standard 2.0's HttpStatusCode has no TooManyRequests member.
    /// </summary>
    public static class AdditionalStatusCode
    {
        public const int TooManyRequests = 429;
    }
}
