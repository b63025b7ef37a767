using System;

namespace IxdeLia.SuralinkIntegration.SuralinkApi.Exceptions
{
    /// <summary>
    /// Exception class for handling SuraLink API errors.
    /// </summary>
    public class SuralinkApiException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SuralinkApiException"/> class.
        /// </summary>
        /// <param name="responseCode">The response code associated with the exception.</param>
        /// <param name="message">The error message associated with the exception.</param>
        public SuralinkApiException(int responseCode, string message)
        {
            ResponseCode = responseCode;
            // Message overrides the base property with the value passed in. The message is not
            // passed to the base constructor, so the base class's own message field stays at its
            // default.
            Message = message;
        }

        /// <summary>
        /// Gets the response code associated with the exception.
        /// </summary>
        public int ResponseCode { get; }

        /// <summary>
        /// Gets the error message associated with the exception.
        /// </summary>
        public override string Message { get; }
    }
}
