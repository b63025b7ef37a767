using QualeZo.Services.Api.Models;
using System.Net.Http;
using System.Threading.Tasks;

namespace QualeZo.Services.Api
{
    /// <summary>
    /// Sends an HttpRequest as GET, PATCH or POST, with string, byte or multipart form content, and
    /// returns the raw response. Unlike the other API interfaces, it takes no CancellationToken.
    /// </summary>
    public interface IHttpClientWrapper
    {
        Task<HttpResponseMessage> GetAsync(HttpRequest request);

        Task<HttpResponseMessage> PatchAsync(HttpRequest request, string content);

        Task<HttpResponseMessage> PostAsync(HttpRequest request, string content);

        Task<HttpResponseMessage> PostAsync(HttpRequest request, byte[] content);

        Task<HttpResponseMessage> PostAsync(HttpRequest request, MultipartFormDataContent content);

        string GetBaseUrl();
    }
}
