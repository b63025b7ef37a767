/*
 * Holds the result of a user-information request, built through a success factory or an error
 * factory that rejects None.
 */
using QualeZo.Models.SignIn;
using System;

namespace ObreLix.UMS.ApiClient.Models
{
    public class UserInfoResponse : Response
    {
        public UserInformation? UserInformation { get; private set; }

        private UserInfoResponse() { }

        /// <summary>
        /// Any value is accepted, including null; GetUserInfoAsync passes the raw deserialization
        /// result straight in.
        /// </summary>
        public static UserInfoResponse CreateSuccessResponse(UserInformation userInformation)
        {
            return new UserInfoResponse
            {
                IsSuccess = true,
                UserInformation = userInformation,
            };
        }

        public static UserInfoResponse CreateErrorResponse(ErrorType errorType, string errorMessage)
        {
            if (errorType == ErrorType.None)
            {
                throw new ArgumentException("Error type cannot be None", nameof(errorType));
            }

            return new UserInfoResponse
            {
                IsSuccess = false,
                ErrorType = errorType,
                ErrorMessage = errorMessage,
            };
        }
    }
}
