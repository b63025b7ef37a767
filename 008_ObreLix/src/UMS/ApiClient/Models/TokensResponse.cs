/*
 * Holds the result of a token request. Its factories make a success carry both tokens non-empty
 * and a failure carry an error type other than None.
 */
using System;

namespace ObreLix.UMS.ApiClient.Models
{
    public class TokensResponse : Response
    {
        /// <summary>
        /// Unlike the other response types, these setters are public, so code outside the factories
        /// can change the tokens after creation.
        /// </summary>
        public string? AccessToken { get; set; }
        public string? RefreshToken { get; set; }

        private TokensResponse() { }

        public static TokensResponse CreateSuccessResponse(string accessToken, string refreshToken)
        {
            // Null and empty are rejected, but whitespace is allowed, which is a looser check than
            // LicenseResponse uses.
            if(string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentException("Access token cannot be empty", nameof(accessToken));
            }
            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new ArgumentException("Refresh token cannot be empty", nameof(refreshToken));
            }

            return new TokensResponse
            {
                IsSuccess = true,
                AccessToken = accessToken,
                RefreshToken = refreshToken
            };
        }

        public static TokensResponse CreateErrorResponse(ErrorType errorType, string errorMessage)
        {
            if(errorType == ErrorType.None)
            {
                throw new ArgumentException("Error type cannot be None", nameof(errorType));
            }

            return new TokensResponse
            {
                IsSuccess = false,
                ErrorType = errorType,
                ErrorMessage = errorMessage
            };
        }
    }
}
