using System;

namespace IxdeLia.AzureDocumentIntelligence.Models.Exceptions
{
    /// <summary>
    /// Thrown on HTTP 429 from the JSON client, so callers can back off and retry.
    /// </summary>
    public class TooManyRequestsException : Exception
    {
        public TooManyRequestsException()
        {
        }
    }
}
