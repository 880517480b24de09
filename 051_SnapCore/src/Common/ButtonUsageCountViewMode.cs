namespace Snap.Core.Common
{
    /// <summary>
    /// Which button presses the usage counts cover: all of them, or those in a date range.
    /// </summary>
    public enum ButtonUsageCountViewMode
    {
        Lifetime,
        Range
    }
}
