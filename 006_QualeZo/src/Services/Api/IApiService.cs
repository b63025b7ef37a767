using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace QualeZo.Services.Api
{
    /// <summary>
    /// Declares low-level HTTP calls. GET and POST go through a caller-supplied HttpClient and
    /// return the raw response. String posts, with or without a token, return the body as a string.
    /// A byte post and an authenticated get return a stream. It also declares an authenticated
    /// PATCH and reports internet access and the base URL.
    /// </summary>
    public interface IApiService
    {
        Task<HttpResponseMessage> PostAsync(string path, HttpClient client, HttpContent content,
            CancellationToken cancellationToken);

        Task<HttpResponseMessage> GetAsync(string path, HttpClient client, CancellationToken cancellationToken);
        Task<string> PostStringAsJsonAsync(string content, string endpoint, CancellationToken token);
        Task<string> PostWithAuthAsync(string authenticationToken, string content, string endpoint, CancellationToken cancellationToken);
        bool HasInternetAccess();
        string GetBaseUrl();
        Task<Stream> PostByteAsStreamAsync(byte[] content, string fullApiUrl, CancellationToken token);
        Task<Stream> GetAsStreamAsync(string fullApiUrl, string accessToken, CancellationToken token);
        Task PatchAsync(string fullApiUrl, string accessToken, string content, CancellationToken token);
    }
}
