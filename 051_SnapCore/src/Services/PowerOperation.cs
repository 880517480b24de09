namespace Snap.Core.Services
{
    /// <summary>
    /// Power operations that can be requested of the device.
    /// </summary>
    public enum PowerOperation
    {
        Sleep = 0,
        Shutdown = 1,
        Restart = 2
    }
}
