/*
 * Creates wrappers for any base URL, and all of them reuse the single DefaultCredentialsHttpClient
 * that the factory creates.
 */
using QualeZo.Utils;

namespace QualeZo.Services.Api
{
    public class IxdeLiaHttpClientFactory : IHttpClientFactory
    {
        private readonly DefaultCredentialsHttpClient httpClient = new DefaultCredentialsHttpClient();

        public IHttpClientWrapper Create(string baseUrl)
        {
            return new HttpClientWrapper(httpClient, baseUrl);
        }
    }
}
