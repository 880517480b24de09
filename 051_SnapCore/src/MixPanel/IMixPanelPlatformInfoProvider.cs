namespace Snap.Core.MixPanel
{
    /// <summary>
    /// The ids the analytics events carry for this installation and app.
    /// </summary>
    public interface IMixPanelPlatformInfoProvider
    {
        string AnalyticsId { get; }

        /// <summary>
        /// The id shared with the maker's other programs on this device.
        /// </summary>
        string SharedAnalyticsId { get; }

        string AppType { get; }
    }
}
