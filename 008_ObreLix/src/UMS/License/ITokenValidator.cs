using ObreLix.UMS.License;

namespace ObreLix.UMS
{
    /// <summary>
    /// Contract of <see cref="TokenValidator"/>.
    /// </summary>
    public interface ITokenValidator
    {
        bool IsUserAccessTokenValid(string token);

        bool IsCompanyTokenValid(string token);

        /// <summary>
        /// Only the refresh-token check needs an issued-at time.
        /// </summary>
        bool IsRefreshTokenValid(string token, long issuedAt);
    }
}
