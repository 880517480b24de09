namespace Snap.Core.Services
{
    /// <summary>
    /// Keeps the device from going idle (screen off, sleep) while set.
    /// </summary>
    public interface IDeviceIdleTimerController
    {
        bool IdleTimerDisabled { get; set; }
    }
}
