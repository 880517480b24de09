using System;
namespace Briteza.AccessIt
{
    /// <summary>
    /// Thrown when a device could not be connected, or its service or characteristic set up.
    /// </summary>
    public class AccessItConnectionFailureException : Exception
    {
        public AccessItConnectionFailureException(ConnectionFailureReason reason)
            : base($"Failed to connect: {reason}")
        {
        }
    }
}
