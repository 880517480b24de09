using PelteMex.Atom;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Takes input settings from the engine, such as which key drives a switch.
    /// </summary>
    public interface IInputCommander
    {
        void ChangeHotKey(string key, HotkeySwitch hotkeySwitch);
    }
}
