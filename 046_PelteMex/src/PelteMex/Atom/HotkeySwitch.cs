namespace PelteMex.Atom
{
    /// <summary>
    /// The two switches the user sets up and the two the device has built in.
    /// </summary>
    public enum HotkeySwitch
    {
        UserSwitch1,
        UserSwitch2,
        DeviceSwitch1,
        DeviceSwitch2
    }
}
