using System;

namespace IxdeLia.SuralinkIntegration.Exceptions
{
    /// <summary>
    /// The host could not supply the SuraLink API key.
    /// </summary>
    public class RetrievingApiKeyException : Exception
    {
        public RetrievingApiKeyException(string message)
            : base(message)
        {
        }
    }
}
