/*
 * Exception that carries only a message, so callers can catch it separately by type.
 */
using System;

namespace Stokes
{
    class WarningException : Exception
    {
        public WarningException(string message)
            : base(message)
        { }
    }
}
