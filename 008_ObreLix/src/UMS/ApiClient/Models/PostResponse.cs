/*
 * Holds the result of a request that returns no payload. Its protected constructor, unlike the
 * private ones on the other response types, lets subclasses extend it.
 */
using System;

namespace ObreLix.UMS.ApiClient.Models
{
    public class PostResponse : Response
    {
        protected PostResponse() { }

        /// <summary>
        /// Success sets only IsSuccess, so ErrorType keeps its default and ErrorMessage stays null.
        /// </summary>
        public static PostResponse CreateSuccessResponse()
        {
            return new PostResponse()
            {
                IsSuccess = true,
            };
        }

        public static PostResponse CreateErrorResponse(ErrorType errorType, string errorMessage)
        {
            if(errorType == ErrorType.None)
            {
                throw new ArgumentException("Error type cannot be None", nameof(errorType));
            }

            return new PostResponse()
            {
                IsSuccess = false,
                ErrorType = errorType,
                ErrorMessage = errorMessage
            };
        }
    }
}
