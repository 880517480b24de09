/*
 * Flag values for keyboard LEDs; each is a single bit, so states combine with OR.
 */
using System;
namespace Briteza.AccessIt
{

    [Flags]
    public enum KeyboardLed
    {
        None = 0,
        NumLock = 1,
        CapsLock = 2,
        ScrollLock = 4,
        Compose = 8,
        Kana = 0x10
    }
}
