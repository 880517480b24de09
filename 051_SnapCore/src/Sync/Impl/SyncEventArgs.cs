/*
 * Value holders passed to sync event listeners. SyncResult records which operation ran, whether it
 * was cancelled and any error. SyncEngineEventArgs carries the action, page set, user, device text
 * and an optional result.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Every property is get-only and set only in the constructor, so values cannot change after
    /// construction.
    /// </summary>
    public struct SyncResult
    {
        public SyncResult(SyncOperationType operation = SyncOperationType.None, bool wasCancelled = false, BritezaError error = null)
        {
            this.Operation = operation;
            this.WasCancelled = wasCancelled;
            this.Error = error;
        }

        public SyncOperationType Operation { get; }

        public bool WasCancelled { get; }

        public BritezaError Error { get; }
    }

    public class SyncEngineEventArgs
    {
        public SyncEngineEventArgs(SyncAction syncAction, PageSet pageSet, string userId, string deviceInfoText, SyncResult? result)
        {
            this.SyncAction = syncAction;
            this.PageSet = pageSet;
            this.UserId = userId;
            this.DeviceInfoText = deviceInfoText;
            this.Result = result;
        }

        public SyncAction SyncAction { get; }

        public PageSet PageSet { get; }

        public string UserId { get; }

        public string DeviceInfoText { get; }

        /// <summary>
        /// Nullable, so it is null whenever the creator passes no result.
        /// </summary>
        public SyncResult? Result { get; }
    }
}
