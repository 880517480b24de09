using PelteMex.Atom;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Raised with the key that now drives the switch.
    /// </summary>
    public delegate void HotKeyChangedEventHandler(string key, HotkeySwitch hotkeySwitch);
}
