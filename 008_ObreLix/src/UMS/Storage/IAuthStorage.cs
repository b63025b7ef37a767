namespace ObreLix.UMS.Storage
{
    /// <summary>
    /// Contract of <see cref="AuthStorage"/>.
    /// </summary>
    public interface IAuthStorage
    {
        void SetRefreshToken(string tokensResponseRefreshToken);

        bool IsRefreshTokenValid();

        string GetRefreshToken();

        void SetAccessToken(string accessTokenToken);

        bool IsAccessTokenValid();

        string GetAccessToken();

        void SetOneTimeCode(string authCode);

        bool HasOneTimeAuthCode();

        /// <summary>
        /// Named to consume, as distinct from HasOneTimeAuthCode, which only checks.
        /// </summary>
        string ConsumeOneTimeAuthCode();

        void SetCompanyLicenseToken(string companyLicenseToken);

        bool CompanyLicenseTokenValid();

        string GetCompanyLicenseToken();

        /// <summary>
        /// Company token and user tokens are invalidated separately.
        /// </summary>
        void InvalidateCompanyLicenseToken();

        void InvalidateUserTokens();
    }
}
