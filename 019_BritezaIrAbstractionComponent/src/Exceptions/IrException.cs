/*
 * Abstract base of this exception set; only this assembly can construct them.
 */
using System;

namespace Briteza.IrAbstractionComponent.Exceptions
{
    public abstract class IrException : Exception
    {
        internal IrException(string message, Exception innerException = null) : base(message, innerException) {}
    }
}
