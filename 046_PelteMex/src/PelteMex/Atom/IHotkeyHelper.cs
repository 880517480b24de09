namespace PelteMex.Atom
{
    /// <summary>
    /// Binds a key to one of the switches on the platform.
    /// </summary>
    public interface IHotkeyHelper
    {
        bool SetHotkey(string key, HotkeySwitch hotkeySwitch);
    }
}
