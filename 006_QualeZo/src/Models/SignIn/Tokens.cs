/*
 * A read-only pair of a refresh token and an access token, both set once in the constructor.
 */
namespace QualeZo.Models.SignIn
{
	public class Tokens
	{
		public string RefreshToken { get; }

		public string AccessToken { get; }

		public Tokens(string refreshToken, string accessToken)
		{
			RefreshToken = refreshToken;
			AccessToken = accessToken;
		}
	}
}
