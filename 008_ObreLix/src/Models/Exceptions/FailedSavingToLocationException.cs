/*
 * Exception type that carries only a caller-supplied message and adds no fields or behaviour of
 * its own.
 */
using System;

namespace ObreLix.Models.Exceptions
{
    public class FailedSavingToLocationException : Exception
    {
        public FailedSavingToLocationException(string message)
            : base(message)
        {
        }
    }
}
