using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace QualeZo.Services.License.Models
{
    /// <summary>
    /// A licence token with its decoded payload. Only the payload is read; the signature is not
    /// checked. A missing token gives an empty payload, so every claim reads as absent.
    /// </summary>
    public class JWTObject
    {
        public JWTObject(string token)
        {
            Token = token;
            TokenPayload = string.IsNullOrEmpty(token) ? new JObject() : DecodePayload(token);
        }

        public string Token { get; }

        public JObject TokenPayload { get; }

        /// <summary>
        /// Decodes the second (base64url) part of "header.payload.signature"; throws FormatException
        /// for a token of another shape.
        /// </summary>
        private static JObject DecodePayload(string token)
        {
            string[] parts = token.Split('.');
            if (parts.Length != 3)
            {
                throw new FormatException("The licence token is not a JWT.");
            }
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + ((4 - payload.Length % 4) % 4), '=');
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        }
    }
}
