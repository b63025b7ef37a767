namespace QualeZo.Services.Api.Models
{
    /// <summary>
    /// Holds HTTP status 429, Too Many Requests, as a plain int.
    /// </summary>
    public static class AdditionalStatusCode
    {
        public const int TooManyRequests = 429;
    }
}
