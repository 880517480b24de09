using System.Collections.Generic;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Implements a basic download queue
    /// </summary>
    public class DownloaderService<TItemInfo> : IDownloaderService<TItemInfo>
        where TItemInfo : IDownloadableItemInfo
    {
        /// <summary>
        /// At most four installs run at once. Further requests wait in arrival order.
        /// </summary>
        private readonly InstallQueue _installQueue = new InstallQueue(4);

        /// <summary>
        /// Retrieves a read-only list of installs that are in progress or queued.
        /// </summary>
        public IReadOnlyList<IInstallToken> GetInstallsInProgress()
        {
            return _installQueue.GetInstallsQueuedOrInProgress();
        }

        public IInstallToken InstallItemAsync(TItemInfo itemInfo, OnInstallStateChangedHandler stateChangedHandler = null, OnInstallCompletedHandler installCompletedHandler = null)
        {
            // A null item yields a null token instead of throwing, so callers must check the
            // result.
            if (itemInfo == null)
            {
                return null;
            }
            return _installQueue.Enqueue(itemInfo, stateChangedHandler, installCompletedHandler);
        }
    }
}
