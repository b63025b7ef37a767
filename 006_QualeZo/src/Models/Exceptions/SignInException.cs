/*
 * Exception for sign-in failures; its constructors only pass message and inner exception on to
 * Exception.
 */
using System;

namespace QualeZo.Models.Exceptions
{
    public class SignInException : Exception
    {
        public SignInException()
        {

        }

        public SignInException(string message) : base(message)
        {

        }

        public SignInException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
