/*
 * Three parameterless exception types with no message or data, so callers can only tell these
 * failures apart by catching each type.
 */
using System;

namespace QualeZo
{
    public class TooManyRequestsException : Exception
    {
        public TooManyRequestsException() { }
    }

    public class QuotaExceededException: Exception
    {
        public QuotaExceededException() { }
    }

    public class TemplatesXMLNotFoundException : Exception
    {
        public TemplatesXMLNotFoundException() : base() { }
    }
}
