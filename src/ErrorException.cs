/*
 * Exception that carries only a message, so callers can catch it separately by type.
 */
using System;

namespace Stokes
{
    class ErrorException : Exception
    {
        public ErrorException(string message)
            : base(message)
        { }
    }
}
