/*
 * Raised when an operation needs a connection that has not been made yet.
 */
using System;

namespace Briteza.IrAbstractionComponent.Exceptions
{
    public class ConnectionNotEstablishedException : IrException
    {
        internal ConnectionNotEstablishedException(string message, Exception innerException = null) : base(message, innerException) {}
    }
}
