using System;

namespace PelteMex.Atom
{
    /// <summary>
    /// What an atom can do or allows. The flags combine; NoCapabilities asks for nothing.
    /// HitTestAllowLocked is only ever passed in a request: it lets locked atoms be hit.
    /// </summary>
    [Flags]
    public enum Capability
    {
        NoCapabilities = 0,
        Selectable = 1,
        Editable = 2,
        Modifiable = 4,
        Movable = 8,
        Sizable = 16,
        Saveable = 32,
        HasPosition = 64,
        NotCopyable = 128,
        CanHaveChildren = 256,
        Droppable = 512,
        CanPaste = 1024,
        Actions = 2048,
        HitTestAllowLocked = 4096
    }
}
