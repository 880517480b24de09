/*
 * Wraps the static SyncEngine sync and king-me calls so that each run is bracketed by a started
 * event before the engine runs and an ended event in a finally block afterwards. FireEvent derives
 * the SyncInProgress flag from the action and then raises SyncEngineEvent, so listeners already
 * see the updated flag when the event arrives. All arguments, including the optional ones, are
 * passed to the engine unchanged.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.IO;
using Snap.Core.Services;
using PropertyChanged;

namespace Snap.Core.Sync.Impl
{
    public class SyncEngineService : ISyncEngineService, ISyncNotificationService, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field, changed only through the private setter of SyncInProgress.
        /// </summary>
        private bool syncInProgress;

        public event SyncEngineEventHandler SyncEngineEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True from a SyncStarted or KingMeStarted event until the next SyncEnded or KingMeEnded
        /// event; it is set only from FireEvent.
        /// </summary>
        public bool SyncInProgress
        {
            get
            {
                return this.syncInProgress;
            }
            private set
            {
                // Because of this equality check, the setter raises PropertyChanged only on a real
                // change, for example false to true, and never for false to false.
                if (this.syncInProgress == value)
                {
                    return;
                }

                this.syncInProgress = value;
                this.OnPropertyChanged("SyncInProgress");
            }
        }

        public async Task<SyncResult> Synchronize(
            PageSet pageSet,
            ISyncServer syncServer,
            string userId,
            string deviceInfoText,
            ISyncCallback callback = null,
            IAppPaths appPaths = null,
            IFileStore fileStore = null,
            Action<string> logAction = null,
            CancellationToken cancellationToken = default)
        {
            // Holds its default until the engine returns, so if SyncEngine.Synchronize throws, the
            // ended event carries that default and the exception still propagates after the
            // finally block.
            SyncResult result = default;
            this.FireEvent(SyncAction.SyncStarted, pageSet, userId, deviceInfoText);

            try
            {
                result = await SyncEngine.Synchronize(
                    pageSet,
                    syncServer,
                    userId,
                    deviceInfoText,
                    callback,
                    appPaths,
                    fileStore,
                    logAction,
                    cancellationToken);
                return result;
            }
            finally
            {
                // Runs on success, on early return and on exception alike, so each started event
                // is paired with an ended one.
                this.FireEvent(SyncAction.SyncEnded, pageSet, userId, deviceInfoText, result);
            }
        }

        public async Task<SyncResult> KingMe(
            PageSet pageSet,
            ISyncServer syncServer,
            string userId,
            string deviceInfoText,
            ISyncCallback callback = null,
            IAppPaths appPaths = null,
            IFileStore fileStore = null,
            Action<string> logAction = null,
            CancellationToken cancellationToken = default)
        {
            // Same pairing as Synchronize, using the KingMe started and ended actions.
            SyncResult result = default;
            this.FireEvent(SyncAction.KingMeStarted, pageSet, userId, deviceInfoText);

            try
            {
                result = await SyncEngine.KingMe(
                            pageSet,
                            syncServer,
                            userId,
                            deviceInfoText,
                            callback,
                            appPaths,
                            fileStore,
                            logAction,
                            cancellationToken);
                return result;
            }
            finally
            {
                this.FireEvent(SyncAction.KingMeEnded, pageSet, userId, deviceInfoText, result);
            }
        }

        private void FireEvent(SyncAction syncAction, PageSet pageSet, string userId, string deviceInfoText, SyncResult? result = null)
        {
            // Only the two started actions count as in progress; SyncEnded and KingMeEnded both
            // give false.
            var inProgress = syncAction == SyncAction.SyncStarted || syncAction == SyncAction.KingMeStarted;
            if (inProgress != this.SyncInProgress)
            {
                this.SyncInProgress = inProgress;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SyncInProgress)));
            }

            // Raised on every call, even when the flag did not change; result is null for the
            // started actions because their callers omit it.
            this.SyncEngineEvent?.Invoke(this, new SyncEngineEventArgs(syncAction, pageSet, userId, deviceInfoText, result));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
