using System.Collections.Generic;

namespace Snap.Core.Services
{
    /// <summary>
    /// Any downloader, whatever its item type (<see cref="DownloaderFactoryService"/> keeps them by type).
    /// </summary>
    public interface IDownloaderService
    {
    }

    /// <summary>
    /// Downloads and installs items of one kind through a queue.
    /// </summary>
    public interface IDownloaderService<TItemInfo> : IDownloaderService where TItemInfo : IDownloadableItemInfo
    {
        /// <summary>
        /// The installs queued or in progress.
        /// </summary>
        IReadOnlyList<IInstallToken> GetInstallsInProgress();

        /// <summary>
        /// Queues the item; returns its install token, or null for a null item.
        /// </summary>
        IInstallToken InstallItemAsync(TItemInfo itemInfo, OnInstallStateChangedHandler stateChangedHandler = null, OnInstallCompletedHandler installCompletedHandler = null);
    }
}
