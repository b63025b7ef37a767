/*
 * HttpClient whose handler answers authentication challenges with the current user's default
 * credentials.
 */
using System.Net.Http;

namespace QualeZo.Utils
{
    public class DefaultCredentialsHttpClient : HttpClient
    {
        public DefaultCredentialsHttpClient() : base(new HttpClientHandler() { UseDefaultCredentials = true })
        {
        }
    }
}
