/*
 * Sends HTTP requests either to a base URL joined with a relative path or to a full URL, and
 * checks connectivity by pinging a fixed list of hosts. PostAsync and GetAsync only build the URL
 * and hand it to a client the caller owns. PostStringAsJsonAsync and PostWithAuthAsync route
 * through PostAsync, while the stream and PATCH methods take full URLs and skip the base. Each
 * method that creates its own client disposes it before returning, and first sets the process-wide
 * ServicePointManager.SecurityProtocol to TLS 1.2. Non-success responses throw, either from
 * EnsureSuccessStatusCode or as HttpStatusCodeException in PostWithAuthAsync.
 */
using QualeZo.Models.Exceptions;
using QualeZo.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QualeZo.Services.Api
{
    public class ApiService : IApiService
    {
        /// <summary>
        /// HasInternetAccess tries these hosts in order, and the first one that answers ends the
        /// check, so later hosts are contacted only when earlier ones fail.
        /// </summary>
        private static readonly string[] PingAddressList = {"www.msftncsi.com", "www.google.com", "www.aparat.com", "www.baidu.com"};
        /// <summary>
        /// This is the timeout for each ping, so when every host times out the check blocks for
        /// roughly four seconds plus any name lookup time.
        /// </summary>
        private const int MaxPingTimeoutMs = 1000;
        /// <summary>
        /// Paths are joined to this base by plain concatenation with no separator added: base "B/"
        /// and path "items" give "B/items", while base "B" gives "Bitems".
        /// </summary>
        private readonly string apiUrlBase;

        public ApiService(string apiUrlBase)
        {
            this.apiUrlBase = apiUrlBase;
        }

        /// <summary>
        /// The client, its headers and the content stay with the caller, and the TLS setting is not
        /// touched here.
        /// </summary>
        public Task<HttpResponseMessage> PostAsync(string path, HttpClient client, HttpContent content, CancellationToken cancellationToken)
        {
            var fullURL = GetFullURL(path);
            return client.PostAsync(fullURL, content, cancellationToken);
        }

        public Task<HttpResponseMessage> GetAsync(string path, HttpClient client, CancellationToken cancellationToken)
        {
            var fullURL = GetFullURL(path);
            return client.GetAsync(fullURL, cancellationToken);
        }

        public async Task<string> PostStringAsJsonAsync(string content, string endpoint, CancellationToken token)
        {
            using (var client = new DefaultCredentialsHttpClient())
            using (var stringContent = new StringContent(content, Encoding.UTF8, "application/json"))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // This replaces the header the StringContent constructor set, which carried a
                // UTF-8 charset parameter, so the request goes out as bare application/json while
                // the body stays UTF-8 encoded.
                stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await PostAsync(endpoint, client, stringContent, token).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        private string GetFullURL(string path)
        {
            return apiUrlBase + path;
        }

        /// <summary>
        /// The bearer token goes on this client's default headers, so it applies only to this one
        /// request, and the body is returned as a string only after a success status.
        /// </summary>
        public async Task<string> PostWithAuthAsync(string authenticationToken, string content, string endpoint, CancellationToken cancellationToken)
        {
            using (var client = new DefaultCredentialsHttpClient())
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationToken);
                var stringContent = new StringContent(content, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await PostAsync(endpoint, client, stringContent, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpStatusCodeException((int)response.StatusCode, response.ReasonPhrase);
                }

                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                stringContent.Dispose();
                return responseContent;
            }
        }

        /// <summary>
        /// Returns false only after every host has failed; an exception from one host, such as a
        /// failing DNS lookup, moves on to the next host.
        /// </summary>
        public bool HasInternetAccess()
        {
            try
            {
                foreach (var ping in PingAddressList)
                {
                    var pingSender = new Ping();
                    string pingAddress = ping;
                    byte[] buffer = new byte[32];
                    int timeout = MaxPingTimeoutMs;
                    var pingOptions = new PingOptions();
                    PingReply reply;
                    try
                    {
                        reply = pingSender.Send(pingAddress, timeout, buffer, pingOptions);
                    }
                    catch (Exception)
                    {
                        // Any send failure, such as a host name that cannot be resolved, skips to
                        // the next host instead of ending the check.
                        continue;
                    }
                    // Statuses other than Success, such as TimedOut, also fall through to the next
                    // host.
                    if (reply != null && reply.Status == IPStatus.Success)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                // Anything thrown outside the per-host try is reported as no access rather than
                // propagated.
                return false;
            }
        }

        public string GetBaseUrl()
        {
            return apiUrlBase;
        }

        /// <summary>
        /// This method takes a full URL, so apiUrlBase is not applied, and the byte array is sent
        /// labelled as form-urlencoded without being encoded here.
        /// </summary>
        public async Task<Stream> PostByteAsStreamAsync(byte[] content, string fullApiUrl, CancellationToken token)
        {
            using (var client = new DefaultCredentialsHttpClient())
            using (var bytesContent = new ByteArrayContent(content))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                bytesContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

                HttpResponseMessage response = await client.PostAsync(fullApiUrl, bytesContent, token).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }
        }

        public async Task<Stream> GetAsStreamAsync(string fullApiUrl, string accessToken, CancellationToken token)
        {
            using (var client = new DefaultCredentialsHttpClient())
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                HttpResponseMessage response = await client.GetAsync(fullApiUrl, token).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                // The whole body is read into a string and re-encoded as UTF-8 into a
                // MemoryStream, so the returned stream does not depend on the response, and a null
                // body yields an empty stream.
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return new MemoryStream(Encoding.UTF8.GetBytes(content ?? ""));
            }
        }

        /// <summary>
        /// The PATCH verb is built by name and sent with a plain HttpClient, and nothing from the
        /// response is returned, so a failure status surfaces only as an HttpRequestException.
        /// </summary>
        public async Task PatchAsync(string fullApiUrl, string accessToken, string content, CancellationToken token)
        {
            using (var client = new HttpClient())
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var httpRequestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), fullApiUrl)
                {
                    Content = new StringContent(content, Encoding.UTF8, "application/json")
                };

                var response = await client.SendAsync(httpRequestMessage, token);

                response.EnsureSuccessStatusCode();
            }
        }
    }
}
