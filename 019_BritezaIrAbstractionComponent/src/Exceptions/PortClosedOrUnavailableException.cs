/*
 * Reports a closed or unavailable port and carries the port number for callers.
 */
using System;

namespace Briteza.IrAbstractionComponent.Exceptions
{
    public class PortClosedOrUnavailableException : IrException
    {
        internal PortClosedOrUnavailableException(int portNumber, string message, Exception innerException = null)
            : base(message, innerException)
        {
            PortNumber = portNumber;
        }

        public int PortNumber { get; }
    }
}
