/*
 * Exception that carries a numeric HTTP status code alongside the usual message and inner
 * exception; every constructor sets HttpCode, which cannot change afterwards.
 */
using System;

namespace QualeZo.Models.Exceptions
{
    public class HttpStatusCodeException : Exception
    {
        public HttpStatusCodeException(int statusCode)
        {
            HttpCode = statusCode;
        }

        public HttpStatusCodeException(int statusCode, string message) : base(message)
        {
            HttpCode = statusCode;
        }

        public HttpStatusCodeException(int statusCode, string message, Exception innerException) : base(message, innerException)
        {
            HttpCode = statusCode;
        }

        public int HttpCode { get; }
    }
}
