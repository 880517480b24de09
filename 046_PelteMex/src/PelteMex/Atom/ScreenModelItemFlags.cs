using System;

namespace PelteMex.Atom
{
    /// <summary>
    /// What one screen model item stands for: a group the scanning method can drill into, a drop
    /// target for the atom being dragged, or a modifier key injected by the host.
    /// </summary>
    [Flags]
    public enum ScreenModelItemFlags
    {
        None = 0,
        IsGroup = 1,
        IsTarget = 2,
        ModifierKey = 4
    }
}
