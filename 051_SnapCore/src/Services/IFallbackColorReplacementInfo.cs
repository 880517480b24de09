namespace Snap.Core.Services
{
    /// <summary>
    /// A replacement that stands in for its source one (FallbackColorReplacementInfo), so it is not
    /// taken for a choice of its own.
    /// </summary>
    public interface IFallbackColorReplacementInfo : IColorReplacementInfo
    {
        IColorReplacementInfo Source { get; }
    }
}
