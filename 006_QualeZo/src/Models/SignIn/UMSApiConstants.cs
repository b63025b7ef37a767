/*
 * Holds the OAuth 2.0 token field names and the authorization-code grant type string.
 */
namespace QualeZo.Models.SignIn
{
    public static class UMSApiConstants
    {
        public const string ACCESS_TOKEN_NODE_NAME = "access_token";
        public const string REFRESH_TOKEN_NODE_NAME = "refresh_token";
        public const string CODE_GRANT_TYPE = "authorization_code";
    }
}
