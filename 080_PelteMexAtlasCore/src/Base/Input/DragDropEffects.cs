/*
 * Drag-and-drop outcomes as combinable flags; Scroll sets only the sign bit.
 */
using System;

namespace PelteMex.AtlasCore.Base.Input
{
    [Flags]
    public enum DragDropEffects
    {
        None = 0,
        Copy = 1,
        Move = 2,
        Scroll = unchecked((int)0x80000000)
    }
}
