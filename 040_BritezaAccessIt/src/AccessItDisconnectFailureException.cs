using System;
namespace Briteza.AccessIt
{
    /// <summary>
    /// Thrown when a connected device could not be disconnected.
    /// </summary>
    public class AccessItDisconnectFailureException : Exception
    {
    }
}
