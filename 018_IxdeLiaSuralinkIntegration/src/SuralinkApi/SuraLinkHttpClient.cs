/*
 * Builds authenticated GET requests and turns the responses into typed objects or raw bytes. Every
 * call goes through GetDataAsync, which loads the API key once from ISuralinkApiKeyManager into
 * token, builds the full URL with GenerateRequestString and sends it with the inherited
 * HttpClient.GetAsync. A non-success status becomes SuralinkApiException carrying the status code
 * and body. The token travels as the acs_tkn query parameter, so it is masked before the URL is
 * logged.
 */
using IxdeLia.SuralinkIntegration.Exceptions;
using IxdeLia.SuralinkIntegration.Services;
using IxdeLia.SuralinkIntegration.Services.Interfaces;
using IxdeLia.SuralinkIntegration.SuralinkApi.Exceptions;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace IxdeLia.SuralinkIntegration.SuraLinkApi;

public class SuraLinkHttpClient : HttpClient, ISuraLinkHttpClient
{
    /// <summary>
    /// The live service; used when the host's base-address setting is blank.
    /// </summary>
    private static readonly string baseUri = "https://api.suralink.com";
    /// <summary>
    /// Inserted after the base address unless the endpoint already begins with it between slashes.
    /// </summary>
    private static readonly string apiVersion = "v1";

    private readonly ILog logger;

    private readonly ISuralinkApiKeyManager suralinkApiKeyManager;

    /// <summary>
    /// Cached after the first non-blank key fetch and reused for every later request of this
    /// instance.
    /// </summary>
    private string token;

    private readonly string baseAddress;

    public SuraLinkHttpClient(ILog logger, ISuralinkApiKeyManager suralinkApiKeyManager, string baseAddress = null)
    {
        // Trailing slashes are trimmed so endpoints starting with / do not make a double slash; a
        // blank value falls back to baseUri.
        this.baseAddress = string.IsNullOrWhiteSpace(baseAddress) ? baseUri : baseAddress.TrimEnd('/');
        this.logger = logger;
        this.suralinkApiKeyManager = suralinkApiKeyManager;

        // Every request carries a no-cache Cache-Control header.
        DefaultRequestHeaders.Clear();
        DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
        {
            NoCache = true
        };
    }

    /// <summary>
    /// Example: endpoint /engagements with offset 0 and limit 100 becomes the base address,
    /// /v1/engagements, ?acs_tkn= and the token, then &amp;offset=0&amp;limit=100. Only the query
    /// pairs are URL-encoded; the endpoint is appended as given. The token check comes first, so
    /// GetApiKeyIfNotExists must run before this.
    /// </summary>
    private string GenerateRequestString(string endpoint, Dictionary<string, string> queryParams = null)
    {
        if (string.IsNullOrEmpty(token))
        {
            throw new ArgumentNullException(nameof(token));
        }

        if (endpoint == null)
        {
            throw new ArgumentNullException(nameof(endpoint));
        }

        var request = new StringBuilder();
        request.Append(baseAddress);

        if (!endpoint.StartsWith("/" + apiVersion + "/"))
        {
            request.Append("/" + apiVersion);
        }

        request.Append(endpoint);
        // When the endpoint already has acs_tkn=, no ? is added either, and extra pairs are joined
        // with & to what it already holds.
        if (!endpoint.Contains("acs_tkn="))
        {
            request.Append('?');
            request.Append("acs_tkn=");
            request.Append(token);
        }

        if (queryParams != null)
        {
            foreach (var queryParam in queryParams)
            {
                request.Append('&');
                request.Append(string.Format("{0}={1}", HttpUtility.UrlEncode(queryParam.Key), HttpUtility.UrlEncode(queryParam.Value)));
            }
        }

        return request.ToString();
    }

    /// <summary>
    /// Deserializes a successful body as T with the ReadAsAsync content extension. callerMemberName
    /// defaults to the calling member's name through CallerMemberName and only feeds error logs.
    /// </summary>
    public Task<T> GetAsync<T>(string endpoint, Dictionary<string, string> query = null, [CallerMemberName] string callerMemberName = "")
        where T : class
    {
        return GetDataAsync(endpoint, async content => await content.ReadAsAsync<T>(), nameof(GetAsync), query, callerMemberName);
    }

    /// <summary>
    /// Returns the whole body as bytes; the content type is not checked.
    /// </summary>
    public Task<byte[]> GetFileAsync(string endpoint, Dictionary<string, string> query = null, [CallerMemberName] string callerMemberName = "")
    {
        return GetDataAsync(endpoint, async content => await content.ReadAsByteArrayAsync(), nameof(GetFileAsync), query, callerMemberName);
    }

    /// <summary>
    /// Every exception, including SuralinkApiException, the key exceptions and transport errors, is
    /// logged here once more and rethrown unchanged.
    /// </summary>
    private async Task<T> GetDataAsync<T>(string endpoint, Func<HttpContent, Task<T>> retrieveDataFunc, string methodName, Dictionary<string, string> query = null, [CallerMemberName] string callerMemberName = "")
    {
        try
        {
            await GetApiKeyIfNotExists();

            var httpRequest = GenerateRequestString(endpoint, query);
            var sw = Stopwatch.StartNew();
            // With a single string argument this resolves to the inherited
            // HttpClient.GetAsync(string), since T of the generic overload cannot be inferred.
            using (var response = await GetAsync(httpRequest))
            {
                // token cannot be empty here, because GenerateRequestString already rejected that,
                // and Replace throws on an empty search value.
                logger.Debug($"\tcall \"{httpRequest.Replace(token, "***")}\" took {sw.ElapsedMilliseconds}ms");
                if (response.IsSuccessStatusCode)
                {
                    return await retrieveDataFunc(response.Content);
                }
                else
                {
                    var responseText = await response.Content.ReadAsStringAsync();
                    logger.Error($"\t(From \"SuraLinkHttpClient.{methodName}\" [{callerMemberName}]) " + response.ReasonPhrase + ": " + responseText);
                    // The status code and raw body travel in the exception, so SuraLinkApi can log
                    // ResponseCode.
                    throw new SuralinkApiException((int)response.StatusCode, responseText);
                }
            }
        }
        catch (Exception exception)
        {
            logger.Error($"\t(SuraLinkHttpClient.{methodName} [{callerMemberName}]) catch Exception of type (" + exception.GetType().Name + ") with message: \"" + exception.Message + "\"");
            throw;
        }
    }

    /// <summary>
    /// Fetches the key only while none is cached. A fetch failure is logged with its cause and
    /// becomes RetrievingApiKeyException. A blank key becomes MissingApiKeyException and leaves
    /// token blank, so the next call tries again.
    /// </summary>
    private async Task GetApiKeyIfNotExists()
    {
        if (!string.IsNullOrWhiteSpace(token))
        {
            return;
        }

        try
        {
            token = await suralinkApiKeyManager.GetApiKey();
        }
        catch (Exception exception)
        {
            logger.Error("Cannot retrieve api key", exception);
            throw new RetrievingApiKeyException("Cannot retrieve api key");
        }

        if (string.IsNullOrWhiteSpace(token))
        {
            throw new MissingApiKeyException("API key is missing from configuration.");
        }
    }
}
