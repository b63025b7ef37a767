/*
 * Fetches template data with authenticated API GETs and downloads XML templates from cloud URLs.
 * The two API calls handle failure in different ways: form extraction throws on a non-success
 * status, while document matching returns null.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using QualeZo.Services.Api.Models;
using Newtonsoft.Json;
namespace QualeZo.Services.Api
{
    using QualeZo.Resources;
    using QualeZo.Utils;

    public class TemplateApiService : ITemplateApiService
    {
        private readonly IApiWrapper apiWrapper;

        public TemplateApiService(IApiWrapper apiWrapper)
        {
            this.apiWrapper = apiWrapper;
        }

        public async Task<string> GetFormExtractionTemplates(CancellationToken cancellationToken)
        {
            var res = await apiWrapper.GetAuthAsync(Urls.GetFormExtractionTemplates, cancellationToken)
                .ConfigureAwait(false);
            // Throws HttpRequestException for any non-2xx status, so an error body is never
            // returned as data.
            res.EnsureSuccessStatusCode();

            var data = await res.Content.ReadAsStringAsync()
                .ConfigureAwait(false);

            return data;
        }

        public async Task<DocumentMatchingTemplateResponse> GetDocumentMatchingTemplates(CancellationToken cancellationToken)
        {
            var res = await apiWrapper.GetAuthAsync(Urls.GetDocumentMatchingTemplates, cancellationToken).ConfigureAwait(false);
            // Only exactly 200 passes; other success codes such as 204 also yield null.
            if (res.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }

            var data = await res.Content.ReadAsStringAsync().ConfigureAwait(false);

            // SASToken is filled from the JSON "token" field through its JsonProperty attribute.
            return JsonConvert.DeserializeObject<DocumentMatchingTemplateResponse>(data);
        }

        public XElement GetTemplateFromCloudStorage(string cloudUrl)
        {
            using (var httpClient = new DefaultCredentialsHttpClient())
            {
                // Blocks on .Result, so failures arrive wrapped in AggregateException. The status
                // code is not checked, and XElement.Parse throws XmlException when the body is not
                // XML.
                var xml = XElement.Parse(httpClient.GetAsync(cloudUrl).Result.Content.ReadAsStringAsync().Result);
                return xml;
            }
        }
    }
}
