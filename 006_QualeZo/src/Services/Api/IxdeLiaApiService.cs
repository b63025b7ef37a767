/*
 * Groups the service's web API calls behind one class. Licence, health and learning calls go
 * straight through the injected IApiWrapper. Metrics go to a TempMetricsApiService that the
 * constructor builds from the same wrapper and the licence service, and template calls are passed
 * on to the injected template service. The class keeps no state beyond these collaborators.
 */
using QualeZo.Metrics;
using QualeZo.Models.Exceptions;
using QualeZo.Resources;
using QualeZo.Services.Api.Models;
using QualeZo.Services.License;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace QualeZo.Services.Api
{
    public class IxdeLiaApiService : IIxdeLiaApiService, ITemplateApiService, IMetricApiService
    {
        private readonly IApiWrapper apiWrapper;
        private readonly ITemplateApiService templateApiService;
        private readonly TempMetricsApiService tempMetricSender;

        public IxdeLiaApiService(IApiWrapper apiWrapper, ILicenseService licenseService, ITemplateApiService templateApiService)
        {
            this.apiWrapper = apiWrapper;
            this.templateApiService = templateApiService;
            // The metrics sender shares this wrapper rather than creating its own.
            tempMetricSender = new TempMetricsApiService(apiWrapper, licenseService);
        }

        public Task<bool> SendMetricsJson(MetricsRequest metricsRequest, CancellationToken token)
        {
            return tempMetricSender.SendMetricsJson(metricsRequest, token);
        }

        /// <summary>
        /// Posts the licence content and returns "Ok" when the JSON reply has no message or an
        /// empty one, otherwise "License Invalid"; a non-success status throws before any parsing.
        /// </summary>
        public async Task<string> TestLicense(string content, CancellationToken token)
        {
            HttpResponseMessage response = await apiWrapper.PostAsync(Urls.PostNewLicenseToken, content, token).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            JObject result = JObject.Parse(json);
            return string.IsNullOrEmpty((string)result["message"]) ? "Ok" : "License Invalid";
        }

        /// <summary>
        /// Returns true on success; a failing status throws from EnsureSuccessStatusCode, so false
        /// is never returned.
        /// </summary>
        public async Task<bool> TestPostHealth(string url, CancellationToken token)
        {
            HttpResponseMessage response = await apiWrapper.PostAsync(url, string.Empty, token);
            response.EnsureSuccessStatusCode();

            return true;
        }

        public async Task PostUserInformation(string name, string email, string authToken, CancellationToken cancellationToken)
        {
            // Building the body from JValue items lets Json.NET quote and escape the name and
            // email.
            var body = new JObject(
                new JProperty("name", new JValue(name)),
                new JProperty("email", new JValue(email))
            ).ToString();

            // Sent through the authenticated post; a non-success status throws to the caller.
            HttpResponseMessage response = await apiWrapper.PostAuthAsync(Urls.PostLearningTrack, body, cancellationToken);
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Returns the raw response body, or null for any failure except name resolution, which is
        /// reported as having no internet connection.
        /// </summary>
        public async Task<string> GetLearnItems(string token, CancellationToken cancellationToken)
        {
            try
            {
                HttpResponseMessage httpResponseMessage = await apiWrapper.GetAuthAsync(Urls.GetLearnItems, cancellationToken).ConfigureAwait(false);

                httpResponseMessage.EnsureSuccessStatusCode();

                return await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (HttpRequestException httpRequestException)
            {
                if (httpRequestException.InnerException is WebException webException &&
                    webException.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    // Thrown from inside this catch clause, so the catch-all below does not
                    // swallow it.
                    throw new NoInternetConnectionException();
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same contract as TestPostHealth, but using GET.
        /// </summary>
        public async Task<bool> TestGetHealth(string url, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await apiWrapper.GetAsync(url, cancellationToken);
            response.EnsureSuccessStatusCode();

            return true;
        }

        #region Templates
        public Task<string> GetFormExtractionTemplates(CancellationToken cancellationToken)
        {
            return templateApiService.GetFormExtractionTemplates(cancellationToken);
        }

        public Task<DocumentMatchingTemplateResponse> GetDocumentMatchingTemplates(CancellationToken cancellationToken)
        {
            return templateApiService.GetDocumentMatchingTemplates(cancellationToken);
        }

        public XElement GetTemplateFromCloudStorage(string cloudUrl)
        {
            return templateApiService.GetTemplateFromCloudStorage(cloudUrl);
        }
        #endregion
    }
}
