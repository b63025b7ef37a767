/*
 * Posts a metrics request to the admin API. It authorizes with the user's access token first and
 * falls back to the company license token. Before sending, it uses the inherited AuthClient
 * refresh methods to renew an expired credential, then checks storage again to decide. The result
 * is a bool: cancellation, a failed authorization, a non-success status or any other exception all
 * return false.
 */
using QualeZo.Metrics;
using QualeZo.Resources;
using QualeZo.Services.Api;
using QualeZo.Services.Api.Models;
using QualeZo.Services.License;
using ObreLix.Models.Settings;
using ObreLix.Services.Logging;
using ObreLix.UMS.Storage;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ObreLix.UMS.ApiClient.Models;

namespace ObreLix.UMS.ApiClient.Metrics
{
    /// <summary>
    /// Keeps its own copies of storage, settings and logger because the base class fields are
    /// private; the logger here is used without a null check.
    /// </summary>
    public class UmsMetricsApiClient(IAuthStorage _authStorage, IHttpClientFactory _httpClientFactory, ApiSettings _apiSettings, ILogger _logger) : AuthClient(_authStorage, _httpClientFactory, _apiSettings, _logger), IMetricApiService
    {
        private readonly IAuthStorage authStorage = _authStorage;
        private readonly ApiSettings apiSettings = _apiSettings;
        private readonly ILogger logger = _logger;

        public async Task<bool> SendMetricsJson(MetricsRequest metricsRequest, CancellationToken token)
        {
            return await TrySendMetricsJson(metricsRequest, token);
        }

        private async Task<bool> TrySendMetricsJson(MetricsRequest metricsRequest, CancellationToken token)
        {
            try
            {
                HttpResponseMessage? response = null;
                // The user path runs first. If the user credential cannot be made valid, response
                // stays null and the company path is tried.
                if (await UserLicenseValid())
                {
                    string accessToken = this.authStorage.GetAccessToken()!;
                    response = await SendWithUserLicense(metricsRequest, accessToken, token);
                }
                // The fallback runs only when the user path sent nothing. A user-path request that
                // got an error status does not fall back; it fails at EnsureSuccessStatusCode.
                if (response == null && await CompanyLicenseValid())
                {
                    string accessToken = this.authStorage.GetCompanyLicenseToken()!;
                    response = await SendWithCompanyLicense(metricsRequest, accessToken, token);
                }
                if (response == null) return false;
                // A non-success status throws here; the general catch logs it and returns false.
                // Cancellation returns false without logging.
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (OperationCanceledException) { return false; }
            catch (Exception e)
            {
                logger.Log(new LogEntry(LoggingEventType.Error, "SendMetricsJson failed", e));
                return false;
            }
        }

        /// <summary>
        /// Refreshes at most once, and only when the refresh token is still valid. The refresh's
        /// returned ErrorType is ignored, and the answer comes from checking the stored access
        /// token again.
        /// </summary>
        private async Task<bool> UserLicenseValid()
        {
            if (authStorage.IsAccessTokenValid()) { return true; }
            if (!authStorage.IsRefreshTokenValid()) { return false; }
            await RefreshAccessTokenAsync();

            return this.authStorage.IsAccessTokenValid();
        }

        /// <summary>
        /// Reads the company and subject from the stored, possibly expired, license token to
        /// request a new one. With no stored license or no company id in it, the company path is
        /// unavailable.
        /// </summary>
        private async Task<bool> CompanyLicenseValid()
        {
            if (this.authStorage.CompanyLicenseTokenValid()) { return true; }
            string? licenseToken = this.authStorage.GetCompanyLicenseToken();

            if (string.IsNullOrEmpty(licenseToken)) { return false; }
            IUmsLicense license = new UmsLicense(licenseToken);
            string? companyId = license.GetCompany();
            if (string.IsNullOrEmpty(companyId)) { return false; }

            await RefreshLicenseAsync(companyId, license.GetSubject());

            return this.authStorage.CompanyLicenseTokenValid();
        }

        private async Task<HttpResponseMessage> SendWithCompanyLicense(MetricsRequest metricsRequest, string accessToken, CancellationToken token)
        {
            // Writes the token into the caller's MetricsRequest object before it is serialized.
            // This path also passes the token to HttpRequest, which the user path does not.
            metricsRequest.token = accessToken;
            string requestContent = JsonConvert.SerializeObject(metricsRequest);
            HttpRequest httpRequest = new HttpRequest(Urls.PostMetrics, token, accessToken);

            return await GetHttpClientWrapper(this.apiSettings.AdminApiUrl).PostAsync(httpRequest, requestContent);
        }

        private async Task<HttpResponseMessage> SendWithUserLicense(MetricsRequest metricsRequest, string accessToken, CancellationToken token)
        {
            // Here the access token goes only into the serialized body.
            metricsRequest.token = accessToken;
            string requestContent = JsonConvert.SerializeObject(metricsRequest);
            HttpRequest httpRequest = new HttpRequest(Urls.PostMetrics, token);

            return await GetHttpClientWrapper(this.apiSettings.AdminApiUrl).PostAsync(httpRequest, requestContent);
        }
    }
}
