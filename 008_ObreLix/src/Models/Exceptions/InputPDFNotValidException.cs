/*
 * Exception type with the three usual constructors, so callers can throw it bare, with a message,
 * or wrapping another exception as its inner cause.
 */
using System;

namespace ObreLix.Models.Exceptions
{
    public class InputPDFNotValidException : Exception
    {
        public InputPDFNotValidException()
        {
        }

        public InputPDFNotValidException(string message)
            : base(message)
        {
        }

        public InputPDFNotValidException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
