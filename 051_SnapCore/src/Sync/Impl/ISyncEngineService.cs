using Snap.Core.EntityModel;
using Snap.Core.Logging;
using Snap.Core.Services;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Provides sync notifications.
    /// </summary>
    public interface ISyncNotificationService : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a value indicating whether a sync operation is in progress.
        /// </summary>
        bool SyncInProgress { get; }

        /// <summary>
        /// Occurs when the sync service has received a notification.
        /// </summary>
        event SyncEngineEventHandler SyncEngineEvent;
    }

    /// <summary>
    /// Handles sync operations on a pageset for specific user.
    /// </summary>
    public interface ISyncEngineService : ISyncNotificationService
    {
        /// <summary>
        /// Synchronizes the specified pageset.
        /// </summary>
        /// <param name="pageSet">The page set.</param>
        /// <param name="syncServer">The sync server on which the entity resides on.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="deviceInfoText">The device information text.</param>
        /// <param name="callback">The synchronize call back instance.</param>
        /// <param name="appPaths">The application paths to comply with.</param>
        /// <param name="fileStore">The store wherein to find dependencies.</param>
        /// <param name="logAction">The log action.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        Task<SyncResult> Synchronize(PageSet pageSet, ISyncServer syncServer, string userId, string deviceInfoText, ISyncCallback callback = null, IAppPaths appPaths = null, Snap.Core.IO.IFileStore fileStore = null, Action<string> logAction = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Forcefully, synchronizes the pageset.
        /// </summary>
        /// <param name="pageSet">The page set.</param>
        /// <param name="syncServer">The sync server on which the entity resides on.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="deviceInfoText">The device information text.</param>
        /// <param name="callback">The synchronize callback instance.</param>
        /// <param name="appPaths">The application paths to comply with.</param>
        /// <param name="fileStore">The store wherein to find dependencies.</param>
        /// <param name="logAction">The logger.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>result of the operation</returns>
        Task<SyncResult> KingMe(PageSet pageSet, ISyncServer syncServer, string userId, string deviceInfoText, ISyncCallback callback = null, IAppPaths appPaths = null, Snap.Core.IO.IFileStore fileStore = null, Action<string> logAction = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// Represents a class that will prepare/persist change set and document files to device prior to performing sync operation.
    /// </summary>
    public interface ISyncCallback
    {
        /// <summary>
        /// Performed on client side as document push attempt is about to begin.
        /// </summary>
        /// <param name="changeSetPath">The change set path.</param>
        void OnAboutToPush(string changeSetPath);

        /// <summary>
        /// Performed as document pull attempt is about to begin.
        /// </summary>
        /// <param name="changeSetPath">The change set path.</param>
        void OnAboutToPull(string changeSetPath);
    }

    /// <summary>
    /// Start and end markers for the two ISyncEngineService operations: SyncStarted and SyncEnded
    /// bracket Synchronize, and KingMeStarted and KingMeEnded bracket KingMe, the forced variant.
    /// Keeping separate pairs lets a listener tell a forced sync from a normal one.
    /// </summary>
    public enum SyncAction
    {
        /// <summary>
        /// Values are implicit, 0 to 3 in declaration order. Inserting a member anywhere but the
        /// end shifts every later value and changes the meaning of any number already stored or
        /// compared. SyncStarted, as zero, is also the default of an unset field.
        /// </summary>
        SyncStarted,
        SyncEnded,
        KingMeStarted,
        KingMeEnded
    }


}
