using System;

namespace Snap.Core.Services
{
    /// <summary>
    /// How a button is drawn in the current mode.
    /// </summary>
    [Flags]
    public enum ButtonVisualStateFlags
    {
        None = 0,
        Normal = 1 << 0,
        Disabled = 1 << 1,
        ForcedVisible = 1 << 2,
        Invisible = 1 << 3,
        Restricted = 1 << 4,
        Dimmed = 1 << 5,
        NotLive = 1 << 6,
        NotPresent = 1 << 7
    }
}
