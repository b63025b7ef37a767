/*
 * Gets and renews user access and refresh tokens and a company license token over HTTP, and saves
 * the results through the injected auth storage. Each public refresh method builds a request body
 * and passes it to a private fetch method. That method posts the body through a cached HTTP client
 * wrapper, maps the HTTP status (and, for licenses, a status field inside the body) to an
 * ErrorType, and reads a flat JSON object of string values into a typed response. On success the
 * public method writes the new tokens to storage; on Unauthorized the refresh-token and license
 * paths clear the stored values. Public methods catch all exceptions, log them and return
 * Application instead of throwing. The protected helpers are shared with the derived metrics and
 * user-info clients.
 */
using QualeZo.Services.Api;
using QualeZo.Services.Api.Models;
using QualeZo.Utils;
using ObreLix.Models.Settings;
using ObreLix.Services.Logging;
using ObreLix.UMS.ApiClient.Models;
using ObreLix.UMS.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.UMS.ApiClient
{
    /// <summary>
    /// The primary-constructor parameters are copied into private fields; derived classes keep
    /// their own copies because these fields are private.
    /// </summary>
    public class AuthClient(IAuthStorage _authStorage, IHttpClientFactory _httpClientFactory, ApiSettings _apiSettings, ILogger _logger) : IAuthClient
    {
        private readonly IAuthStorage authStorage = _authStorage;
        private readonly IHttpClientFactory httpClientFactory = _httpClientFactory;
        private readonly ApiSettings apiSettings = _apiSettings;
        /// <summary>
        /// Every log call here uses the null-conditional operator, so a null logger only turns
        /// logging off.
        /// </summary>
        private readonly ILogger? logger = _logger;
        /// <summary>
        /// Holds one wrapper per distinct base Uri, created on first use by GetHttpClientWrapper;
        /// the token endpoint uses the UMS base URL and the license endpoint uses the admin base
        /// URL.
        /// </summary>
        private Dictionary<Uri, IHttpClientWrapper> httpClientWrappers = [];

        /// <summary>
        /// Trades the stored one-time auth code for a new access/refresh token pair. A missing or
        /// empty code returns Application without any network call.
        /// </summary>
        public async Task<ErrorType> RefreshTokensWithOneTimeCodeAsync()
        {
            // This check runs outside the try block, so an exception thrown by HasOneTimeAuthCode
            // reaches the caller instead of being turned into Application.
            if (!authStorage.HasOneTimeAuthCode())
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "One time auth code not found in storage"));
                return ErrorType.Application;
            }
            try
            {
                string? oneTimeCode = authStorage.ConsumeOneTimeAuthCode();
                if (string.IsNullOrEmpty(oneTimeCode))
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, "One time auth code is empty"));
                    return ErrorType.Application;
                }

                // Builds a form-encoded body. The code and redirect URL are percent-escaped, for
                // example a code "a b" is sent as "a%20b"; the grant type from settings is
                // inserted as it is.
                string tokenRequestBody = $"code={Uri.EscapeDataString(oneTimeCode)}&redirect_uri={Uri.EscapeDataString(apiSettings.RedirectUrl)}&grant_type={apiSettings.CodeGrantType}";
                TokensResponse response = await GetTokensAsync(tokenRequestBody);
                if (response.IsSuccess)
                {
                    // The null-forgiving operators hold because
                    // TokensResponse.CreateSuccessResponse rejects empty tokens, so a success
                    // response always carries both.
                    authStorage.SetAccessToken(response.AccessToken!);
                    authStorage.SetRefreshToken(response.RefreshToken!);
                }

                // Failed responses return their own error type. Success responses never set
                // ErrorType, so a success returns the enum's default value.
                return response.ErrorType!;
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error while refreshing tokens", ex));
                return ErrorType.Application;
            }
        }

        /// <summary>
        /// Swaps the stored refresh token for a new token pair. If the refresh token is invalid or
        /// empty, it returns Application without contacting the server.
        /// </summary>
        public async Task<ErrorType> RefreshAccessTokenAsync()
        {
            try
            {
                if (!authStorage.IsRefreshTokenValid())
                {
                    return ErrorType.Application;
                }

                string? refreshToken = authStorage.GetRefreshToken();
                if (string.IsNullOrEmpty(refreshToken))
                {
                    return ErrorType.Application;
                }

                // For example, refresh token "x+y" becomes "refresh_token=x%2By&grant_type="
                // followed by the grant type from settings.
                string tokenRequestBody = $"refresh_token={Uri.EscapeDataString(refreshToken)}&grant_type={apiSettings.RefreshTokenGrantType}";
                TokensResponse response = await GetAccessTokenAsync(tokenRequestBody);
                if (response.IsSuccess)
                {
                    authStorage.SetAccessToken(response.AccessToken!);
                    authStorage.SetRefreshToken(response.RefreshToken!);
                }
                else if (response.ErrorType == ErrorType.Unauthorized)
                {
                    // Unauthorized comes from HTTP 400 or 401 (see GetErrorByHttpStatusCode) and
                    // clears the stored user tokens; Server, Network and Application errors leave
                    // them in place.
                    authStorage.InvalidateUserTokens();
                }

                return response.ErrorType!;
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error while refreshing access token", ex));
                return ErrorType.Application;
            }
        }

        /// <summary>
        /// Requests a new company license token for the given company. An empty subject is replaced
        /// by a random 32-character string; that string is generated before the company id is
        /// checked.
        /// </summary>
        public async Task<ErrorType> RefreshLicenseAsync(string companyId, string companySubject)
        {
            try
            {
                string subject = string.IsNullOrEmpty(companySubject) ? Util.GenerateRandomString(32) : companySubject;
                if (string.IsNullOrEmpty(companyId))
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, "Company id is null or empty"));
                    return ErrorType.Application;
                }

                // The four property names come from settings; the values are the hashed id, the
                // app version, the company id and the subject.
                JObject json = new JObject
                {
                    new JProperty(apiSettings.HashIdKey, new JValue(Util.GetHashedId())),
                    new JProperty(apiSettings.VersionKey, new JValue(App.AppVersion)),
                    new JProperty(apiSettings.KeyCompany, new JValue(companyId)),
                    new JProperty(apiSettings.KeySubject, new JValue(subject))
                };

                LicenseResponse response = await GetCompanyLicense(json.ToString());

                if (response.IsSuccess)
                {
                    // The license is stored only on success; an Unauthorized result clears the
                    // stored license token, and other errors keep it.
                    authStorage.SetCompanyLicenseToken(response.CompanyLicense!);
                }
                else if (response.ErrorType == ErrorType.Unauthorized)
                {
                    authStorage.InvalidateCompanyLicenseToken();
                }

                return response.ErrorType!;
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error while refreshing company license", ex));
                return ErrorType.Application;
            }
        }

        /// <summary>
        /// Checks for errors at two levels: first the HTTP status, then an internal status code
        /// read from the JSON body. The body must deserialize as a flat string-to-string map; if it
        /// does not, the catch turns the failure into an error response.
        /// </summary>
        private async Task<LicenseResponse> GetCompanyLicense(string requestJsonContent, CancellationToken cancellationToken = default)
        {
            try
            {
                HttpResponseMessage responseMessage = await SendCompanyLicenseRequestAsync(requestJsonContent, cancellationToken);
                ErrorType errorType = GetErrorByHttpStatusCode(responseMessage.StatusCode);
                if (errorType != ErrorType.None)
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, $"Error {errorType} while getting company license"));
                    // Returns the HTTP reason phrase as the error message.
                    return LicenseResponse.CreateErrorResponse(errorType, responseMessage.ReasonPhrase!);
                }

                string responseJsonString = await responseMessage.Content.ReadAsStringAsync();
                Dictionary<string, string> tokenEndpointDecoded = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseJsonString)!;

                // A status key that is missing or cannot be parsed leaves 0, which maps to None,
                // so processing goes on to read the license.
                int responseStatusCode = 0;
                if (tokenEndpointDecoded.TryGetValue(apiSettings.CompanyLicenseResponseStatusKey, out string? statusCodeString))
                {
                    if (!int.TryParse(statusCodeString, out responseStatusCode))
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Debug, $"Error while parsing response status code"));
                    }
                }
                else
                {
                    logger?.Log(new LogEntry(LoggingEventType.Debug, $"Response status code not found"));
                }
                // For example, a body status of "2" parses to 2 and maps to Unauthorized. The
                // result is an error carrying the body's message, and RefreshLicenseAsync then
                // clears the stored license.
                errorType = GetErrorByInternalStatusCode(responseStatusCode);
                if (errorType != ErrorType.None)
                {
                    if (!tokenEndpointDecoded.TryGetValue(apiSettings.CompanyLicenseResponseMessageKey, out string? errorMessage))
                    {
                        logger?.Log(new LogEntry(LoggingEventType.Debug, $"Error message not found in response"));
                        errorMessage = "Error message not found in response";
                    }

                    return LicenseResponse.CreateErrorResponse(errorType, errorMessage);
                }

                // A missing license key and an empty license value are both reported as a Server
                // error.
                if (!tokenEndpointDecoded.TryGetValue(apiSettings.LicenseTokenNodeName, out string? companyLicense))
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, "License token not found in response"));
                    return LicenseResponse.CreateErrorResponse(ErrorType.Server, "License token not found in response");
                }
                if (string.IsNullOrEmpty(companyLicense))
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, "License token not found in response"));
                    return LicenseResponse.CreateErrorResponse(ErrorType.Server, "License token not found in response");
                }

                return LicenseResponse.CreateSuccessResponse(companyLicense);
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error while getting company license", ex));
                // A WebException maps to Network; every other exception maps to Application.
                return LicenseResponse.CreateErrorResponse(GetErrorByException(ex), ex.Message);
            }
        }

        /// <summary>
        /// Works the same way as GetTokensAsync and differs only in its log text: posts to the
        /// token endpoint, maps the HTTP status, then parses the token pair.
        /// </summary>
        private async Task<TokensResponse> GetAccessTokenAsync(string tokenRequestBody, CancellationToken cancellationToken = default)
        {
            try
            {
                HttpResponseMessage responseMessage = await SendTokensRequestAsync(tokenRequestBody, cancellationToken);
                ErrorType errorType = GetErrorByHttpStatusCode(responseMessage.StatusCode);
                if (errorType != ErrorType.None)
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, $"Error {errorType} while getting access token"));
                    return TokensResponse.CreateErrorResponse(errorType, responseMessage.ReasonPhrase!);
                }

                string responseJsonString = await responseMessage.Content.ReadAsStringAsync();
                Dictionary<string, string> tokenEndpointDecoded = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseJsonString)!;

                return ParseTokensResponse(tokenEndpointDecoded);
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error while getting access token", ex));
                return TokensResponse.CreateErrorResponse(GetErrorByException(ex), ex.Message);
            }
        }

        private async Task<TokensResponse> GetTokensAsync(string tokenRequestBody, CancellationToken cancellationToken = default)
        {
            try
            {
                HttpResponseMessage responseMessage = await SendTokensRequestAsync(tokenRequestBody, cancellationToken);
                ErrorType errorType = GetErrorByHttpStatusCode(responseMessage.StatusCode);
                if (errorType != ErrorType.None)
                {
                    logger?.Log(new LogEntry(LoggingEventType.Error, $"Error {errorType} while getting tokens"));
                    return TokensResponse.CreateErrorResponse(errorType, responseMessage.ReasonPhrase!);
                }

                string responseJsonString = await responseMessage.Content.ReadAsStringAsync();
                Dictionary<string, string> tokenEndpointDecoded = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseJsonString)!;

                return ParseTokensResponse(tokenEndpointDecoded);
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error while getting tokens", ex));
                return TokensResponse.CreateErrorResponse(GetErrorByException(ex), ex.Message);
            }
        }

        /// <summary>
        /// Needs both tokens to be non-empty. The refresh token is checked first, so when both are
        /// missing the error names the refresh token.
        /// </summary>
        private TokensResponse ParseTokensResponse(Dictionary<string, string> tokenEndpointDecoded)
        {
            if (!tokenEndpointDecoded.TryGetValue(apiSettings.RefreshTokenNodeName, out string? refreshToken))
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Refresh token not found in response"));
                return TokensResponse.CreateErrorResponse(ErrorType.Server, "Refresh token not found in response");
            }
            if (string.IsNullOrEmpty(refreshToken))
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Refresh token not found in response"));
                return TokensResponse.CreateErrorResponse(ErrorType.Server, "Refresh token not found in response");
            }
            if (!tokenEndpointDecoded.TryGetValue(apiSettings.AccessTokenNodeName, out string? accessToken))
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Access token not found in response"));
                return TokensResponse.CreateErrorResponse(ErrorType.Server, "Access token not found in response");
            }
            if (string.IsNullOrEmpty(accessToken))
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Access token not found in response"));
                return TokensResponse.CreateErrorResponse(ErrorType.Server, "Access token not found in response");
            }

            return TokensResponse.CreateSuccessResponse(accessToken, refreshToken);
        }

        /// <summary>
        /// Encodes the already-escaped form body as ASCII and posts it to the token endpoint on the
        /// UMS API base URL.
        /// </summary>
        private async Task<HttpResponseMessage> SendTokensRequestAsync(string tokenRequestBody, CancellationToken cancellationToken)
        {
            byte[] encodedRequestBody = Encoding.ASCII.GetBytes(tokenRequestBody);
            HttpRequest tokenRequest = new(apiSettings.TokenEndpoint, cancellationToken);
            return await GetHttpClientWrapper(this.apiSettings.UmsApiUrl).PostAsync(tokenRequest, encodedRequestBody);
        }

        /// <summary>
        /// Sends UTF-8 JSON with an explicit content type to the license endpoint on the admin API
        /// base URL.
        /// </summary>
        private async Task<HttpResponseMessage> SendCompanyLicenseRequestAsync(string requestJsonContent, CancellationToken cancellationToken)
        {
            byte[] encodedRequestBody = Encoding.UTF8.GetBytes(requestJsonContent);
            HttpRequest tokenRequest = new(apiSettings.LicenseEndpoint, cancellationToken)
            {
                ContentType = "application/json"
            };
            return await GetHttpClientWrapper(this.apiSettings.AdminApiUrl).PostAsync(tokenRequest, encodedRequestBody);
        }

        /// <summary>
        /// Internal codes 1 and 2 mean Unauthorized. Every other value, including the default 0,
        /// means no error.
        /// </summary>
        private ErrorType GetErrorByInternalStatusCode(int statusCode)
        {
            return statusCode switch
            {
                1 => ErrorType.Unauthorized,
                2 => ErrorType.Unauthorized,
                _ => ErrorType.None,
            };
        }

        /// <summary>
        /// Only 200 counts as success, and 400 and 401 map to Unauthorized. Any other status, for
        /// example 201, 204, 403 or 500, becomes Server.
        /// </summary>
        protected ErrorType GetErrorByHttpStatusCode(HttpStatusCode statusCode)
        {
            return statusCode switch
            {
                HttpStatusCode.OK => ErrorType.None,
                HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized => ErrorType.Unauthorized,
                _ => ErrorType.Server,
            };
        }

        /// <summary>
        /// Entries are keyed by Uri, so URLs that give equal Uri values share one wrapper. An
        /// invalid URL makes the Uri constructor throw, and the caller's try block catches that.
        /// </summary>
        protected IHttpClientWrapper GetHttpClientWrapper(string url)
        {
            if (httpClientWrappers.ContainsKey(new Uri(url)))
            {
                return httpClientWrappers[new Uri(url)];
            }
            IHttpClientWrapper httpClient = httpClientFactory.Create(url);
            httpClientWrappers.Add(new Uri(url), httpClient);
            return httpClient;
        }

        protected ErrorType GetErrorByException(Exception ex)
        {
            return ex is WebException ? ErrorType.Network : ErrorType.Application;
        }
    }
}
