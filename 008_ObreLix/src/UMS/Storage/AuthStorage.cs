/*
 * Holds authentication state. Refresh, access and company licence tokens are kept in isolated
 * storage under fixed keys. The one-time auth code lives only in memory. Validity checks read the
 * stored value, treat an empty one as invalid, and pass the rest to ITokenValidator. Clearing
 * writes empty strings instead of removing keys, and because the getters default to empty strings,
 * a cleared value reads the same as one never set.
 */
using QualeZo.Services.IsolatedStorage;
using System;

namespace ObreLix.UMS.Storage
{
    public class AuthStorage : IAuthStorage
    {
        public const string REFRESH_TOKEN_KEY = "refresh_token";
        /// <summary>
        /// Holds the issue time as decimal text of Unix seconds. SetRefreshToken writes it and
        /// IsRefreshTokenValid parses it back.
        /// </summary>
        public const string REFRESH_TOKEN_ISSUED_AT_KEY = "refresh_token_issued_at";
        public const string ACCESS_TOKEN_KEY = "access_token";
        public const string COMPANY_LICENSE_TOKEN_KEY = "token";

        private readonly IIsolatedStorage isolatedStorage;
        private readonly ITokenValidator tokenValidator;

        /// <summary>
        /// Not persisted, so it is lost whenever this instance is created again.
        /// </summary>
        private string oneTimeCode = string.Empty;

        public AuthStorage(IIsolatedStorage _isolatedStorage, ITokenValidator _tokenValidator)
        {
            isolatedStorage = _isolatedStorage;
            tokenValidator = _tokenValidator;
        }

        public void SetRefreshToken(string tokensResponseRefreshToken)
        {
            // An empty string is rejected with ArgumentNullException just like null. The other
            // setters follow the same rule.
            if (string.IsNullOrEmpty(tokensResponseRefreshToken))
            {
                throw new ArgumentNullException(nameof(tokensResponseRefreshToken));
            }

            var issuedAt = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            SetValue(REFRESH_TOKEN_ISSUED_AT_KEY, issuedAt.ToString());

            // Setting refresh token after issuedAt, because logging out relies on refresh token to be empty
            // and this ordering prevents a hypothetical situation where refresh token is set but issuedAt isn't 
            SetValue(REFRESH_TOKEN_KEY, tokensResponseRefreshToken);
        }

        public bool IsRefreshTokenValid()
        {
            var refreshToken = GetRefreshToken();

            if (string.IsNullOrEmpty(refreshToken))
            {
                return false;
            }

            var issuedAt = isolatedStorage.GetValue(REFRESH_TOKEN_ISSUED_AT_KEY, string.Empty);
            if (string.IsNullOrEmpty(issuedAt))
            {
                return false;
            }

            // A stored value that is not a whole number, such as "abc", makes the token invalid
            // instead of throwing.
            if (!long.TryParse(issuedAt, out long issuedAtUnixTime))
            {
                return false;
            }

            // The validator checks only that the issue time is in the past and younger than its
            // lifetime, not the token text itself.
            return tokenValidator.IsRefreshTokenValid(refreshToken, issuedAtUnixTime);
        }

        public string GetRefreshToken()
        {
            return isolatedStorage.GetValue(REFRESH_TOKEN_KEY, string.Empty);
        }

        public void SetAccessToken(string accessTokenToken)
        {
            if (string.IsNullOrEmpty(accessTokenToken))
            {
                throw new ArgumentNullException(nameof(accessTokenToken));
            }

            isolatedStorage.SetValue(ACCESS_TOKEN_KEY, accessTokenToken);
        }

        public bool IsAccessTokenValid()
        {
            var accessToken = GetAccessToken();

            if (string.IsNullOrEmpty(accessToken))
            {
                return false;
            }

            // Expiry and the user licensing method are checked by parsing the token inside
            // TokenValidator.
            return tokenValidator.IsUserAccessTokenValid(accessToken);
        }

        public string GetAccessToken()
        {
            return isolatedStorage.GetValue(ACCESS_TOKEN_KEY, string.Empty);
        }

        public void SetOneTimeCode(string authCode)
        {
            if(String.IsNullOrEmpty(authCode))
                throw new ArgumentNullException(nameof(authCode));

            oneTimeCode = authCode;
        }

        public bool HasOneTimeAuthCode()
        {
            return !string.IsNullOrEmpty(oneTimeCode);
        }

        public string ConsumeOneTimeAuthCode()
        {
            // Read and clear. The first call returns the code, and later calls return an empty
            // string until SetOneTimeCode is called again.
            var stateCopy = oneTimeCode;
            oneTimeCode = string.Empty;

            return stateCopy;
        }

        public void SetCompanyLicenseToken(string companyLicenseToken)
        {
            if (string.IsNullOrEmpty(companyLicenseToken))
            {
                throw new ArgumentNullException(nameof(companyLicenseToken));
            }

            isolatedStorage.SetValue(COMPANY_LICENSE_TOKEN_KEY, companyLicenseToken);
        }

        public bool CompanyLicenseTokenValid()
        {
            var companyLicenseToken = GetCompanyLicenseToken();

            if(string.IsNullOrEmpty(companyLicenseToken))
            {
                return false;
            }

            return tokenValidator.IsCompanyTokenValid(companyLicenseToken);
        }

        public string GetCompanyLicenseToken()
        {
            return isolatedStorage.GetValue(COMPANY_LICENSE_TOKEN_KEY, string.Empty);
        }

        public void InvalidateCompanyLicenseToken()
        {
            SetValue(COMPANY_LICENSE_TOKEN_KEY, string.Empty);
        }

        /// <summary>
        /// Leaves the issue time and the company licence token in place. A leftover issue time does
        /// no harm, because IsRefreshTokenValid checks for an empty refresh token first.
        /// </summary>
        public void InvalidateUserTokens()
        {
            SetValue(REFRESH_TOKEN_KEY, string.Empty);
            SetValue(ACCESS_TOKEN_KEY, string.Empty);
            oneTimeCode = string.Empty;
        }

        private void SetValue(string key, string value)
        {
            isolatedStorage.SetValue(key, value);
        }
    }
}
