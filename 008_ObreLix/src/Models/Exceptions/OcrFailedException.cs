/*
 * Exception type that takes only a message and adds nothing beyond the base Exception.
 */
using System;

namespace ObreLix.Models.Exceptions
{
    public class OCRFailedException : Exception
    {
        public OCRFailedException(string message)
            : base(message)
        {
        }
    }
}
