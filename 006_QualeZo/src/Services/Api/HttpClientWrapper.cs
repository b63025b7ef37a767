/*
 * Sends HTTP requests through one injected HttpClient by turning an HttpRequest model into an
 * HttpRequestMessage. Each public verb method picks the method and body type, and the typed
 * MakeRequest overloads wrap that body as HttpContent. All of them end in the private overload,
 * which builds the URL, sets content type, extra headers and bearer token, then sends with the
 * request's cancellation token. The body and the message are disposed once the send finishes, and
 * the returned response is left open for the caller.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using QualeZo.Services.Api.Models;

namespace QualeZo.Services.Api
{
    public class HttpClientWrapper : IHttpClientWrapper
    {
        private readonly HttpClient httpClient;

        /// <summary>
        /// Prefix joined to every request path by GetFullUrl; when it is null or whitespace, paths
        /// are used as given and must be absolute.
        /// </summary>
        private readonly string baseUrl;

        public HttpClientWrapper(HttpClient httpClient, string baseUrl = null)
        {
            this.httpClient = httpClient;
            this.baseUrl = baseUrl;
        }

        public Task<HttpResponseMessage> GetAsync(HttpRequest request)
        {
            return this.MakeRequest(request, HttpMethod.Get);
        }

        public Task<HttpResponseMessage> PatchAsync(HttpRequest request, string content)
        {
            return this.MakeRequest(request, new HttpMethod("PATCH"), content);
        }

        public Task<HttpResponseMessage> PostAsync(HttpRequest request, string content)
        {
            return this.MakeRequest(request, HttpMethod.Post, content);
        }

        public Task<HttpResponseMessage> PostAsync(HttpRequest request, byte[] content)
        {
            return this.MakeRequest(request, HttpMethod.Post, content);
        }

        public Task<HttpResponseMessage> PostAsync(HttpRequest request, MultipartFormDataContent content)
        {
            return this.MakeRequest(request, HttpMethod.Post, content);
        }

        protected Task<HttpResponseMessage> MakeRequest(HttpRequest request, HttpMethod method)
        {
            // The cast selects the HttpContent overload, since a bare null would match the string,
            // byte[] and multipart overloads as well.
            return this.MakeRequest(request, method, (HttpContent)null);
        }

        protected async Task<HttpResponseMessage> MakeRequest(HttpRequest request, HttpMethod method, string content)
        {
            // A null string sends no body at all rather than an empty JSON body.
            if (content == null)
            {
                return await this.MakeRequest(request, method, (HttpContent)null);
            }

            using (var stringContent = new StringContent(content, Encoding.UTF8, "application/json"))
            {
                return await this.MakeRequest(request, method, stringContent);
            }
        }

        protected async Task<HttpResponseMessage> MakeRequest(HttpRequest request, HttpMethod method, byte[] content)
        {
            // new ByteArrayContent throws ArgumentNullException on a null array, so unlike the
            // string path a null never becomes a bodiless request.
            using (var byteArrayContent = new ByteArrayContent(content))
            {
                byteArrayContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                return await this.MakeRequest(request, method, byteArrayContent);
            }
        }

        protected async Task<HttpResponseMessage> MakeRequest(HttpRequest request, HttpMethod method, MultipartFormDataContent content)
        {
            // Takes ownership of the caller's multipart content: it is disposed when the send
            // finishes, so the same instance cannot be sent again.
            using (HttpContent multipartFormDataContent = content)
            {
                return await this.MakeRequest(request, method, multipartFormDataContent);
            }
        }

        private async Task<HttpResponseMessage> MakeRequest(HttpRequest request, HttpMethod method, HttpContent httpContent)
        {
            // This is a process-wide setting, assigned again before every send.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            using (var webRequest = new HttpRequestMessage())
            {
                webRequest.Content = httpContent;
                webRequest.Method = method;

                // With no base URL, a relative path makes new Uri throw UriFormatException.
                var url = this.GetFullUrl(request.Path);
                webRequest.RequestUri = new Uri(url);

                if (webRequest.Content != null && !string.IsNullOrEmpty(request.ContentType))
                {
                    // Setting a content type needs a body, so it is skipped when Content is null.
                    webRequest.Content.Headers.ContentType = new MediaTypeHeaderValue(request.ContentType);
                }

                foreach (var header in request.Headers)
                {
                    // Headers.Add rejects content headers such as Content-Type on request headers,
                    // so those must go through ContentType instead.
                    webRequest.Headers.Add(header.Key, header.Value);
                }

                if (!string.IsNullOrWhiteSpace(request.AuthToken))
                {
                    // Assigned after the custom headers, so it replaces any Authorization entry
                    // from Headers; a whitespace-only token adds nothing.
                    webRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", request.AuthToken);
                }

                // Not disposed here: the caller owns the returned response and its content.
                var response = await this.httpClient.SendAsync(webRequest, request.CancellationToken);

                return response;
            }
        }

        public string GetBaseUrl()
        {
            return this.baseUrl;
        }

        protected string GetFullUrl(string path)
        {
            if (!string.IsNullOrWhiteSpace(this.baseUrl))
            {
                // Joined with no separator added, so base "/v1" and path "/items" give
                // "/v1/items".
                return this.baseUrl + path;
            }

            return path;
        }
    }
}
