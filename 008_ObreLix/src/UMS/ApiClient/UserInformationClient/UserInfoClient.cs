/*
 * Reads and updates the signed-in user's information on the UMS API using the stored access token.
 * Neither method refreshes the token: if it is not valid they return an Application error without
 * a network call. HTTP statuses and exceptions go through the inherited AuthClient mappings, and
 * failures come back as response objects rather than exceptions.
 */
using QualeZo.Models.SignIn;
using QualeZo.Services.Api;
using QualeZo.Services.Api.Models;
using ObreLix.Models.Settings;
using ObreLix.Services.Logging;
using ObreLix.UMS.ApiClient.Models;
using ObreLix.UMS.Storage;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObreLix.UMS.ApiClient.UserInformationClient
{
    public class UserInfoClient(IAuthStorage _authStorage, IHttpClientFactory _httpClientFactory, ApiSettings _apiSettings, ILogger _logger) : AuthClient(_authStorage, _httpClientFactory, _apiSettings, _logger), IUserInfoClient
    {
        private readonly IAuthStorage authStorage = _authStorage;
        private readonly ApiSettings apiSettings = _apiSettings;
        private readonly ILogger? logger = _logger;

        public async Task<UserInfoResponse> GetUserInfoAsync()
        {
            try
            {
                // The token is only checked, never refreshed. Callers must run the AuthClient
                // refresh first if they want a renewed token.
                if (!authStorage.IsAccessTokenValid())
                {
                    logger!.Log(new LogEntry(LoggingEventType.Error, "No valid access token found"));
                    return UserInfoResponse.CreateErrorResponse(ErrorType.Application, "No valid access token found");
                }

                string accessToken = authStorage.GetAccessToken()!;
                HttpResponseMessage responseMessage = await RequestUserInfo(accessToken);
                // Only HTTP 200 is success; 400 and 401 give Unauthorized and all other statuses
                // give Server.
                ErrorType errorType = GetErrorByHttpStatusCode(responseMessage.StatusCode);
                if (errorType != ErrorType.None)
                {
                    logger!.Log(new LogEntry(LoggingEventType.Error, "Error while getting user information"));
                    return UserInfoResponse.CreateErrorResponse(errorType, "Error while getting user information");
                }

                string jsonResponse = await responseMessage.Content.ReadAsStringAsync();
                // The body is mapped straight onto UserInformation. A JSON null body gives a null
                // object, which is still wrapped as a success.
                UserInformation userInformation = JsonConvert.DeserializeObject<UserInformation>(jsonResponse)!;
                return UserInfoResponse.CreateSuccessResponse(userInformation);
            }
            catch (Exception ex)
            {
                logger!.Log(new LogEntry(LoggingEventType.Error, "Error while checking access token validity", ex));
                return UserInfoResponse.CreateErrorResponse(GetErrorByException(ex), "Error while checking access token validity");
            }
        }

        /// <summary>
        /// Sends the user name as JSON in a PATCH to the user-info endpoint, with the access token
        /// on the request. Any 200 response counts as success.
        /// </summary>
        public async Task<PostResponse> SendUserNameAsync(UserName userName)
        {
            try
            {
                if (!authStorage.IsAccessTokenValid())
                {
                    logger!.Log(new LogEntry(LoggingEventType.Error, "No valid access token found"));
                    return PostResponse.CreateErrorResponse(ErrorType.Application, "No valid access token found");
                }

                string accessToken = authStorage.GetAccessToken()!;
                IHttpClientWrapper httpClient = GetHttpClientWrapper(this.apiSettings.UmsApiUrl);
                string userObject = JsonConvert.SerializeObject(userName);
                HttpRequest userInfoRequest = new(apiSettings.UserInfoEndpoint, System.Threading.CancellationToken.None, accessToken);
                HttpResponseMessage responseMessage = await httpClient.PatchAsync(userInfoRequest, userObject);
                ErrorType errorType = GetErrorByHttpStatusCode(responseMessage.StatusCode);
                if (errorType != ErrorType.None)
                {
                    logger!.Log(new LogEntry(LoggingEventType.Error, "Error while getting user information"));
                    return PostResponse.CreateErrorResponse(errorType, "Error while getting user information");
                }

                return PostResponse.CreateSuccessResponse();
            }
            catch (Exception ex)
            {
                logger!.Log(new LogEntry(LoggingEventType.Error, "Error while sending user information", ex));
                return PostResponse.CreateErrorResponse(GetErrorByException(ex), "Error while sending user information");
            }
        }

        /// <summary>
        /// Sends a GET to the user-info endpoint on the UMS base URL with no cancellation and the
        /// access token attached.
        /// </summary>
        private async Task<HttpResponseMessage> RequestUserInfo(string accessToken)
        {
            IHttpClientWrapper httpClient = GetHttpClientWrapper(this.apiSettings.UmsApiUrl);
            HttpRequest userInfoRequest = new(apiSettings.UserInfoEndpoint, System.Threading.CancellationToken.None, accessToken);
            return await httpClient.GetAsync(userInfoRequest);
        }
    }
}
