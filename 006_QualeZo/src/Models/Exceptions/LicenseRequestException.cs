/*
 * Exception for license request failures; its constructors only pass message and inner exception
 * on to Exception.
 */
using System;

namespace QualeZo.Models.Exceptions
{
    public class LicenseRequestException : Exception
    {
        public LicenseRequestException()
        {

        }

        public LicenseRequestException(string message) : base(message)
        {

        }

        public LicenseRequestException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
