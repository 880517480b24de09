using System;

namespace Snap.Core.Services
{
    /// <summary>
    /// What a button does not react to in the current mode; no flag means fully interactable.
    /// </summary>
    [Flags]
    public enum ButtonInteractionStateFlags
    {
        FullyInteractable = 0,
        TapDisabled = 1 << 0,
        NoDoubleTap = 1 << 1,
        NotLive = 1 << 2
    }
}
