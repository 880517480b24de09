namespace Snap.Core.MixPanel
{
    /// <summary>
    /// Names the hardware accessory in use, for analytics.
    /// </summary>
    public interface IHardwareAccessoryAnalyticsService
    {
        string GetDeviceIdentification();
    }
}
