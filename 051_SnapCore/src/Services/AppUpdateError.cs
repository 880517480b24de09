namespace Snap.Core.Services
{
    /// <summary>
    /// Why an update of the program failed.
    /// </summary>
    public enum AppUpdateError
    {
        Unknown,
        Cancelled,
        LowBattery,
        WifiRequired,
        WifiRecommended,
        Other,
        NoNetworkConnectionAvailable,
    }
}
