using System;

namespace Snap.Core
{
    /// <summary>
    /// The AccessIt device's connection state; Transmitting is added to it while a signal is sent.
    /// </summary>
    [Flags]
    public enum AccessItState
    {
        Disconnected = 1 << 0,
        Connecting = 1 << 1,
        Connected = 1 << 2,
        Disconnecting = 1 << 3,
        Transmitting = 1 << 4
    }
}
