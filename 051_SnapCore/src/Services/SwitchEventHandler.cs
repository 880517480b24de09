namespace Snap.Core.Services
{
    /// <summary>
    /// Delegate raised when a switch is pressed or released.
    /// </summary>
    /// <param name="id">the switch identifier</param>
    /// <param name="pressed">true if the switch is pressed</param>
    public delegate void SwitchEventHandler(int id, bool pressed);
}
