/*
 * Groups base URLs, endpoint paths, grant-type strings and request or response key names. Only the
 * two base URLs and the two key fields can be set; the paths and the other names are fixed
 * getters. Full addresses come from joining a base URL to a path, as UmsAuthorizationUri does.
 */
using QualeZo.Resources;

namespace ObreLix.Models.Settings
{
    public class ApiSettings
    {
        public string AdminApiUrl { get; set; } = "https://api.vendor.example";

        public string UmsApiUrl { get; set; } = "https://api.vendor.example/identity/oauth2";

        public string TokenEndpoint => "/token";

        /// <summary>
        /// Read from the shared Urls resource, so these settings cannot change it.
        /// </summary>
        public string RedirectUrl => Urls.UmsServerRedirectionUrl;

        public string LicenseEndpoint => "/license/api/tokens/new";

        public string AccessTokenNodeName => "access_token";

        public string RefreshTokenNodeName => "refresh_token";

        public string LicenseTokenNodeName => "token";

        public string CodeGrantType => "authorization_code";

        public string RefreshTokenGrantType => "refresh_token";

        /// <summary>
        /// KeyCompany and KeySubject are public fields, not getter-only properties, so unlike the
        /// other key names they can be reassigned.
        /// </summary>
        public string KeyCompany = "company";

        public string KeySubject = "sub";

        public string CompanyLicenseResponseStatusKey => "status";

        public string CompanyLicenseResponseMessageKey => "message";

        public string HashIdKey => "hashId";

        public string VersionKey => "version";

        public string UserInfoEndpoint => "/userinfo";

        public string UmsAuthorizationEndpoint => "/authorize";

        public string UmsAuthorizationCodeKey => "code";

        /// <summary>
        /// Rebuilt on each read, so a later change to UmsApiUrl carries through. The path supplies
        /// the slash, because plain concatenation adds none.
        /// </summary>
        public string UmsAuthorizationUri => UmsApiUrl + UmsAuthorizationEndpoint;

        public string UmsRedirectHostName => "com.vendor.excel";
    }
}
