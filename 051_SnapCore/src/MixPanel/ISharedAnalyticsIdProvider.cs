namespace Snap.Core.MixPanel
{
    /// <summary>
    /// Keeps the analytics id shared on this device; the platform stores it.
    /// </summary>
    public interface ISharedAnalyticsIdProvider
    {
        /// <summary>
        /// Returns the stored id, or stores and returns <paramref name="seedValue"/> (a new id when
        /// it is empty) when there is none.
        /// </summary>
        string GetOrCreate(string seedValue);
    }
}
