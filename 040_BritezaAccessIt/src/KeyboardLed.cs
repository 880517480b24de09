using System;
namespace Briteza.AccessIt
{

    /// <summary>
    /// Flags that can be combined, e.g. 6 means CapsLock and ScrollLock are both lit.
    /// </summary>
    [Flags]
    public enum KeyboardLed
    {
        Led_None = 0,
        Led_NumLock = 1,
        Led_CapsLock = 2,
        Led_ScrollLock = 4,
        Led_Compose = 8,
        Led_Kana = 0x10
    }
}
