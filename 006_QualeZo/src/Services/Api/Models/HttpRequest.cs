/*
 * Describes one call for HttpClientWrapper: path, optional content type, extra headers, bearer
 * token and cancellation token.
 */
using System.Collections.Generic;
using System.Threading;

namespace QualeZo.Services.Api.Models
{
    public class HttpRequest
    {
        public HttpRequest(string path, CancellationToken cancellationToken, string authToken = null)
        {
            this.Path = path;
            this.CancellationToken = cancellationToken;
            this.AuthToken = authToken;
        }

        public string ContentType { get; set; }

        /// <summary>
        /// Starts empty so the wrapper's header loop has something to enumerate; setting it to null
        /// makes that loop throw.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();

        public string Path { get; set; }

        public string AuthToken { get; set; }

        public CancellationToken CancellationToken { get; set; }
    }
}
