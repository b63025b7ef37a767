namespace QualeZo.Services.Api
{
    /// <summary>
    /// Builds an HTTP client wrapper bound to the given base URL.
    /// </summary>
    public interface IHttpClientFactory
    {
        IHttpClientWrapper Create(string baseUrl);
    }
}
