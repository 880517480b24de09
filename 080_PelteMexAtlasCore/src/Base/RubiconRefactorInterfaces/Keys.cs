using System;

namespace PelteMex.AtlasCore.Base.RubiconRefactorInterfaces
{
    /// <summary>
    /// Key codes and modifiers. The values are the Windows virtual-key codes, because key codes
    /// arrive from the hosts as plain integers and are cast to Keys.
    /// </summary>
    [Flags]
    public enum Keys
    {
        None = 0,
        LeftMouseButton = 0x01,
        RightMouseButton = 0x02,
        Tab = 0x09,
        Enter = 0x0D,
        Return = 0x0D,
        Escape = 0x1B,
        Space = 0x20,
        Left = 0x25,
        Up = 0x26,
        Right = 0x27,
        Down = 0x28,
        Delete = 0x2E,
        D0 = 0x30,
        D1 = 0x31,
        D2 = 0x32,
        D3 = 0x33,
        D4 = 0x34,
        D5 = 0x35,
        D6 = 0x36,
        D7 = 0x37,
        D8 = 0x38,
        D9 = 0x39,
        B = 0x42,
        I = 0x49,
        U = 0x55,
        OemOpenBrackets = 0xDB,
        Oem6 = 0xDD,
        Shift = 0x10000,
        Control = 0x20000,
        Alt = 0x40000
    }
}
