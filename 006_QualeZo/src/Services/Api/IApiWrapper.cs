using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace QualeZo.Services.Api
{
    /// <summary>
    /// Declares HTTP calls by relative path, each returning the raw HttpResponseMessage: GET, POST
    /// with string or byte content, and PATCH. Each call has an Auth variant. Every call takes a
    /// CancellationToken so the caller can abandon a request in flight.
    /// </summary>
    public interface IApiWrapper
    {
        Task<HttpResponseMessage> GetAsync(string path, CancellationToken cancellationToken);

        Task<HttpResponseMessage> GetAuthAsync(string path, CancellationToken cancellationToken);

        Task<HttpResponseMessage> PostAsync(string path, string content, CancellationToken cancellationToken);

        Task<HttpResponseMessage> PostAsync(string path, byte[] content, CancellationToken cancellationToken);

        Task<HttpResponseMessage> PostAuthAsync(string path, string content, CancellationToken cancellationToken);

        Task<HttpResponseMessage> PostAuthAsync(string path, byte[] content, CancellationToken cancellationToken);

        Task<HttpResponseMessage> PatchAsync(string path, string content, CancellationToken cancellationToken);

        Task<HttpResponseMessage> PatchAuthAsync(string path, string content, CancellationToken cancellationToken);
    }
}
