/*
 * Exception signalling that no internet connection was available; the three constructors only pass
 * message and inner exception on to Exception.
 */
using System;
namespace QualeZo.Models.Exceptions
{
    public class NoInternetConnectionException : Exception
    {
        public NoInternetConnectionException()
        {

        }

        public NoInternetConnectionException(string message) : base(message)
        {

        }

        public NoInternetConnectionException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
