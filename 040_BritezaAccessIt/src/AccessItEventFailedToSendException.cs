using System;
namespace Briteza.AccessIt
{
    /// <summary>
    /// Thrown when a device could not send an event; Reason tells why.
    /// </summary>
    public class AccessItEventFailedToSendException : Exception
    {
        public EventFailedReason Reason { get; }

        public AccessItEventFailedToSendException(AccessItEvent aevent, EventFailedReason reason)
            : base($"Failed to send {aevent?.GetType().Name}: {reason}")
        {
            Reason = reason;
        }
    }
}
