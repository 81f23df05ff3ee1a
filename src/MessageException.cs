/*
 * Exception that carries only a message, so callers can catch it separately by type.
 */
using System;

namespace Stokes
{
    class MessageException : Exception
    {
        public MessageException(string message)
            : base(message)
        { }
    }
}
