/*
 * Mouse buttons as combinable flags, each a distinct bit from 0x100000 up, so none overlaps the
 * Shift, Control or Alt bits of Keys.
 */
using System;

namespace PelteMex.AtlasCore.Base.RubiconRefactorInterfaces
{
    [Flags]
    public enum MouseButtons
    {
        None = 0,
        Left = 0x100000,
        Right = 0x200000,
        Middle = 0x400000,
        XButton1 = 0x800000,
        XButton2 = 0x1000000
    }
}
