using System;

namespace PelteMex.Atom
{
    /// <summary>
    /// The events an atom's scripts can handle. The flags combine into the set an atom supports.
    /// </summary>
    [Flags]
    public enum ScriptEventType
    {
        None = 0,
        Selected = 1,
        HighlightStateChanged = 2,
        ProjectClose = 4
    }
}
