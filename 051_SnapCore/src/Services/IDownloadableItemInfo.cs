namespace Snap.Core.Services
{
    /// <summary>
    /// Something that can be downloaded and installed (a symbol set, its data, a voice).
    /// </summary>
    public interface IDownloadableItemInfo
    {
        string DisplayName { get; }
    }
}
