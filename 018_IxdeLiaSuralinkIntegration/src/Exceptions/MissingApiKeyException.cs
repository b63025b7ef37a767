using System;

namespace IxdeLia.SuralinkIntegration.Exceptions
{
    /// <summary>
    /// The host has no SuraLink API key.
    /// </summary>
    public class MissingApiKeyException : Exception
    {
        public MissingApiKeyException(string message)
            : base(message)
        {
        }
    }
}
