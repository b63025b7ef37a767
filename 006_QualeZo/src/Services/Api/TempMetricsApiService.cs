/*
 * Posts a metrics payload as JSON with the current license token and reports the outcome as a bool
 * instead of throwing. A 401 triggers one license refresh and one resend. SendRequest reads the
 * token again on each attempt, so the resend carries the refreshed value. Failures other than
 * cancellation are logged with the status code and the response body.
 */
namespace QualeZo.Services.Api
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using QualeZo.Metrics;
    using QualeZo.Resources;
    using QualeZo.Services.License;
    using Newtonsoft.Json;

    internal class TempMetricsApiService
    {
        private readonly IApiWrapper apiWrapper;
        private readonly ILicenseService licenseService;

        public TempMetricsApiService(
            IApiWrapper apiWrapper,
            ILicenseService licenseService)
        {
            this.apiWrapper = apiWrapper;
            this.licenseService = licenseService;
        }

        public async Task<bool> SendMetricsJson(MetricsRequest metricsRequest, CancellationToken token)
        {
            var statusCode = HttpStatusCode.OK;
            var responseString = string.Empty;
            try
            {
                HttpResponseMessage response = await this.SendRequest(metricsRequest, token);
                // Only the first attempt's code is recorded here.
                statusCode = response.StatusCode;

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // CancellationToken.None lets the refresh run even if the caller's token is
                    // cancelled; only this single retry is made.
                    await licenseService.RefreshLicenseAsync(CancellationToken.None);
                    response = await this.SendRequest(metricsRequest, token);
                }

                if (!response.IsSuccessStatusCode)
                {
                    // The body is read before EnsureSuccessStatusCode throws, so the catch block
                    // can log the server's message.
                    responseString = await response.Content.ReadAsStringAsync();
                }

                response.EnsureSuccessStatusCode();

                return true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation, including TaskCanceledException, returns false without logging.
                return false;
            }
            catch (Exception ex)
            {
                CoreGlobals.Logger?.Error($"{nameof(this.SendMetricsJson)} failed with code {statusCode}\n message:{responseString}", ex);
                return false;
            }
        }

        private async Task<HttpResponseMessage> SendRequest(MetricsRequest metricsRequest, CancellationToken token)
        {
            // Writes the token into the caller's request object on every attempt.
            metricsRequest.token = this.licenseService.Token;
            var metricsString = JsonConvert.SerializeObject(metricsRequest);
            return await this.apiWrapper.PostAsync(Urls.PostMetrics, metricsString, token);
        }
    }
}
