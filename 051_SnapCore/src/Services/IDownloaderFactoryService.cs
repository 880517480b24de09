namespace Snap.Core.Services
{
    /// <summary>
    /// Gives the downloader of each kind of item.
    /// </summary>
    public interface IDownloaderFactoryService
    {
        IDownloaderService<TItemInfo> Create<TItemInfo>() where TItemInfo : IDownloadableItemInfo;
    }
}
