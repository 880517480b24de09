/*
 * Raised when continuous sending is requested while it is already running.
 */
using System;

namespace Briteza.IrAbstractionComponent.Exceptions
{
    public class AlreadyContinuousSendingException : IrException
    {
        internal AlreadyContinuousSendingException(string message, Exception innerException = null) : base(message, innerException) {}
    }
}
