/*
 * Tracks one downloadable item through download and install as a state machine. The token holds
 * the current InstallStateBase object, and each nested state's Start or Stop picks the next state
 * and hands it to SetState, which updates State, raises StateChanged and disposes the replaced
 * state. A token begins queued, and StartInstallation runs the current state's Start, which probes
 * the server and moves either to a downloading state or to ConnectingState, which waits for
 * connectivity and retries. A finished download passes through DownloadedState straight into the
 * subclass's installing state. Progress flows from the download service into BytesDownloaded and
 * TotalDownloadBytes, and the nested states raise InstallCompleted on stops and failures with a
 * wasStopped flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.IO;
using Snap.Core.Locale;
using Snap.Core.Services.RoyaltyRegistry;
using Snap.Core.Utilities;
using PropertyChanged;
using Snap.Core.Common;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// The PropertyChanged attribute weaves change notification into the property setters, so
    /// State, BytesDownloaded and TotalDownloadBytes raise PropertyChanged when they are assigned
    /// new values.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public abstract class InstallTokenBase : IInstallToken
    {
        /// <summary>
        /// Supplied by the subclass and passed to FireAndForget when StartInstallation launches the
        /// current state's start task.
        /// </summary>
        protected abstract ILogger Logger { get; }

        private InstallState _state;
        private long _bytesDownloaded;
        private long _totalDownloadBytes;
        /// <summary>
        /// The current state object. It is null only after Dispose, which turns StartInstallation
        /// and CancelInstallation into no-ops.
        /// </summary>
        private InstallStateBase _stateInfo;

        /// <summary>
        /// Base for every state. A state knows its parent token, reports its InstallState, and
        /// moves the token on by calling SetState from Start or Stop. The default Stop only raises
        /// InstallCompleted with wasStopped true and leaves the current state in place.
        /// </summary>
        public abstract class InstallStateBase : IDisposable
        {
            protected readonly InstallTokenBase _parentToken;
            public abstract InstallState State { get; }
            public abstract Task Start();

            protected InstallStateBase(InstallTokenBase parentToken)
            {
                _parentToken = parentToken;
            }
            public virtual void Stop()
            {
                _parentToken.OnInstallCompleted(wasStopped: true);
            }

            public virtual void Dispose()
            {
                /* Implementers may override this method to perform cleanup when the installation state object is no longer 
                 * needed (including when it is no longer the current installation state object) */
            }
        }

        public event OnInstallStateChangedHandler StateChanged;
        public event OnInstallCompletedHandler InstallCompleted;

        public InstallState State
        {
            get => _state;
            protected set
            {
                if (_state == value)
                    return;
                _state = value;
            }
        }

        public IDownloadableItemInfo ItemInfo { get; }

        protected InstallTokenBase(IDownloadableItemInfo itemInfo)
        {
            ItemInfo = itemInfo;
            // The enum and the state object are set directly here rather than through SetState, so
            // no StateChanged is raised for the initial state.
            State = InstallState.DownloadQueued;
            _stateInfo = new DownloadQueuedState(this);
        }

        public void StartInstallation()
        {
            // Copied to a local so that a concurrent Dispose nulling the field cannot slip in
            // between the null check and the call.
            var stateInfo = _stateInfo;
            if (stateInfo == null)
                return;

            // Start is not awaited. The caller returns at once and the state machine carries on by
            // itself.
            stateInfo.Start().FireAndForget(Logger);
        }

        public void CancelInstallation()
        {
            // Delegates to the current state, so the effect depends on progress: a queued or
            // connecting install returns to AvailableForDownload, and a running download is
            // cancelled through its token.
            _stateInfo?.Stop();
        }

        public long BytesDownloaded
        {
            get => _bytesDownloaded;
            private set
            {
                if (_bytesDownloaded == value)
                    return;

                _bytesDownloaded = value;
            }
        }

        public long TotalDownloadBytes
        {
            get => _totalDownloadBytes;
            private set
            {
                if (_totalDownloadBytes == value)
                    return;

                _totalDownloadBytes = value;
            }
        }

        [DependsOn(nameof(TotalDownloadBytes), nameof(BytesDownloaded))]
        public float DownloadPercentage
        {
            get
            {
                // When no total is known, or the item has zero size, the download reads as
                // complete instead of dividing by zero.
                if (TotalDownloadBytes == 0)
                    return 100.0f;

                // Computed in float arithmetic. For example, 512 of 2048 bytes gives 100 * 512 /
                // 2048 = 25.0.
                return 100.0f * BytesDownloaded / TotalDownloadBytes;
            }
        }

        public void Dispose()
        {
            _stateInfo?.Dispose();
            _stateInfo = null;
        }

        /// <summary>
        /// The order matters. The field and State switch before StateChanged fires, so handlers see
        /// the new state, and the old state is disposed last. States often call this from inside
        /// their own Start or Stop, so the calling method resumes after its state has already been
        /// replaced and disposed.
        /// </summary>
        public void SetState(InstallStateBase newState)
        {
            var oldStateInfo = _stateInfo;
            _stateInfo = newState;
            State = newState.State;
            StateChanged?.Invoke(this, State);
            if (oldStateInfo != null)
                oldStateInfo.Dispose();
        }

        public void OnInstallCompleted(bool wasStopped)
        {
            InstallCompleted?.Invoke(this, wasStopped);
        }

        /// <summary>
        /// Called from DownloadingState's progress callback. Each setter raises its own change, and
        /// DependsOn makes DownloadPercentage notify as well.
        /// </summary>
        public void OnDownloadProgress(long bytesDownloaded, long totalDownloadBytes)
        {
            BytesDownloaded = bytesDownloaded;
            TotalDownloadBytes = totalDownloadBytes;
        }
        public abstract string GetDestinationFilePath(IDownloadableItemInfo itemInfo);

        /// <summary>
        /// Subclass hooks: the concrete token builds the downloading and installing states, and the
        /// reachability check decides between downloading and ConnectingState.
        /// </summary>
        protected abstract InstallStateBase FactoryInstallingState();
        protected abstract InstallStateBase FactoryDownloadingState();
        protected abstract Task<bool> CanReachDownloadServer(int timeout, CancellationToken cancellationToken);

        public virtual void DeleteDownloadedFile(IDownloadableItemInfo itemInfo)
        {
            var filePath = GetDestinationFilePath(itemInfo);
            // The path comes from the same subclass method DownloadingState uses, so it matches
            // where the file is written and checked.
            CoreIoc.Provider.Resolve<IFileStore>().DeleteFile(filePath);
        }


        /// <summary>
        /// Idle state reached after a stop or a cancelled download. Start does nothing here, so
        /// calling StartInstallation on such a token leaves it idle.
        /// </summary>
        protected class AvailableForDownloadState : InstallStateBase
        {
            public AvailableForDownloadState(InstallTokenBase parentToken) : base(parentToken)
            {
            }

            public override InstallState State => InstallState.AvailableForDownload;

            public override Task Start()
            {
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Initial state. Start probes the server once, then hands over to either a downloading
        /// state or ConnectingState.
        /// </summary>
        private class DownloadQueuedState : InstallStateBase
        {
            private CancellationTokenSource _cancellationTokenSource;

            public DownloadQueuedState(InstallTokenBase parentToken) : base(parentToken)
            {
            }

            public override InstallState State => InstallState.DownloadQueued;

            public override async Task Start()
            {
                _cancellationTokenSource = new CancellationTokenSource();

                // 3000 is passed as the timeout. The token lets Stop abandon the check.
                var canConnect = await _parentToken.CanReachDownloadServer(3000, _cancellationTokenSource.Token).ConfigureAwait(false);

                // Stop may run while the check is awaited. It has already switched the token to
                // AvailableForDownload, and continuing here would overwrite that state.
                if (_cancellationTokenSource.IsCancellationRequested)
                    return;

                var nextState = canConnect ? _parentToken.FactoryDownloadingState() : new ConnectingState(_parentToken);

                // The new state is set before its Start runs, so it is current while it works.
                _parentToken.SetState(nextState);

                await nextState.Start().ConfigureAwait(false);
            }

            public override void Stop()
            {
                _cancellationTokenSource?.Cancel();
                // SetState also disposes this queued state. base.Stop then raises InstallCompleted
                // with wasStopped true.
                _parentToken.SetState(new AvailableForDownloadState(_parentToken));
                base.Stop();
            }
        }

        /// <summary>
        /// Waits for a working connection and retries the server check in a background loop.
        /// Success moves to a downloading state, and too many failures move to InstallFailedState.
        /// Connectivity events start the loop when the web returns and cancel it when the web
        /// drops.
        /// </summary>
        private class ConnectingState : InstallStateBase
        {
            /// <summary>
            /// Used as the Task.Delay interval, in milliseconds, between failed checks.
            /// </summary>
            private const int RetryTime = 10000; // 10 seconds
            /// <summary>
            /// The loop fails once the count exceeds this value. Checks one to three fail and wait,
            /// and a fourth failed check ends in InstallFailedState, so there are at most four
            /// checks and three 10-second waits.
            /// </summary>
            private const int MaxRetries = 3;

            private readonly ILogger _logger;
            private readonly IWebConnectionStatusService _connectionService;
            /// <summary>
            /// Guards _retryInProgress and _retryCancellationTokenSource, which the connectivity
            /// event, Stop and the loop's finally block all touch.
            /// </summary>
            private readonly object _retrySyncRoot = new object();
            private CancellationTokenSource _retryCancellationTokenSource;
            private int _retryCount;
            /// <summary>
            /// True while a RetryDownloadLoop runs, so repeated "available" events cannot start
            /// parallel loops.
            /// </summary>
            private bool _retryInProgress;

            public ConnectingState(InstallTokenBase parentToken) : base(parentToken)
            {
                _logger = CoreIoc.Provider.Resolve<ILogger<ConnectingState>>();
                _connectionService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
            }

            public override InstallState State => InstallState.Connecting;

            public override void Dispose()
            {
                // The connection service outlives this state. Without this removal, a replaced
                // state would keep reacting to connectivity changes.
                _connectionService.StatusChanged -= OnWebConnectionStatusChanged;
                base.Dispose();
            }

            public override Task Start()
            {
                // Subscribes before checking, so a change just after the check is not missed. If
                // the web is down now, the loop starts later from the event.
                _connectionService.StatusChanged += OnWebConnectionStatusChanged;
                if (_connectionService.IsWebConnectionAvailable())
                    StartRetryDownload();
                return Task.CompletedTask;
            }

            public override void Stop()
            {
                lock (_retrySyncRoot)
                    _retryCancellationTokenSource?.Cancel();
                // Any running loop is cancelled first. Then the state returns to
                // AvailableForDownload, and base.Stop raises InstallCompleted.
                _parentToken.SetState(new AvailableForDownloadState(_parentToken));
                base.Stop();
            }

            private void StartRetryDownload()
            {
                lock (_retrySyncRoot)
                {
                    // A loop is already running and owns the current token source.
                    if (_retryInProgress)
                        return;

                    _retryInProgress = true;
                    _retryCancellationTokenSource = new CancellationTokenSource();
                }

                // The loop runs on the thread pool and its task is not awaited, so Start returns
                // at once.
                Task.Run(() => RetryDownloadLoop(_retryCancellationTokenSource.Token)).FireAndForget(_logger);
            }

            private async Task RetryDownloadLoop(CancellationToken token)
            {
                try
                {
                    // Each new loop, for example after the connection dropped and came back,
                    // counts failures from zero again.
                    _retryCount = 0;
                    while (true)
                    {
                        token.ThrowIfCancellationRequested();
                        // The check receives CancellationToken.None, so a cancel only takes effect
                        // at the checks around it or during the delay.
                        var canConnect = await _parentToken.CanReachDownloadServer(3000, CancellationToken.None);
                        token.ThrowIfCancellationRequested();

                        if (canConnect)
                        {
                            // Unsubscribes before switching, so no connectivity event can restart
                            // a loop during the transition.
                            _connectionService.StatusChanged -= OnWebConnectionStatusChanged;
                            var nextState = _parentToken.FactoryDownloadingState();
                            _parentToken.SetState(nextState);
                            nextState.Start().FireAndForget(_logger);
                            return;
                        }

                        _retryCount++;
                        if (_retryCount > MaxRetries)
                        {
                            _logger.LogError($"Failed to connect to server after {_retryCount} retries.");
                            var state = new InstallFailedState(_parentToken);
                            _parentToken.SetState(state);
                            // Unlike the stop paths, this reports wasStopped false.
                            _parentToken.OnInstallCompleted(wasStopped: false);
                            return;
                        }

                        _logger.LogError($"Cannot reach server, now on retry {_retryCount} of {MaxRetries}");
                        // A cancel during this wait throws TaskCanceledException, which ends the
                        // loop.
                        await Task.Delay(RetryTime, token).ConfigureAwait(false);
                    }
                }
                catch (TaskCanceledException)
                {
                    /* Do nothing, will have been handled elsewhere. */
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The flag is cleared on every exit, so the next "available" event can start a
                    // fresh loop.
                    lock (_retrySyncRoot)
                        _retryInProgress = false;
                }
            }

            private void OnWebConnectionStatusChanged(IWebConnectionStatusService sender, bool webConnectionAvailable)
            {
                if (webConnectionAvailable)
                {
                    StartRetryDownload();
                }
                else
                {
                    // Losing the connection cancels the running loop at its next check or during
                    // its wait. The state stays Connecting until the web returns.
                    lock (_retrySyncRoot)
                        _retryCancellationTokenSource?.Cancel();
                }
            }
        }

        /// <summary>
        /// Base for the subclass download states. Start runs optional pre-download checks and skips
        /// the download when a file of the expected size already exists. Otherwise it starts the
        /// download service with itself as progress callback, and the completion callback picks the
        /// next state.
        /// </summary>
        protected abstract class DownloadingState : InstallStateBase, IOperationProgressCallback
        {
            private readonly ILogger _logger;
            private readonly IWebFileDownloadService _downloadService;
            private readonly object _downloadingSyncRoot = new object();
            private CancellationTokenSource _cancellationTokenSource;
            /// <summary>
            /// Blocks a second Start while a download runs. It is reset on completion and by the
            /// transition helpers.
            /// </summary>
            private bool _isDownloading;

            protected abstract string GetDownloadUrl(IDownloadableItemInfo itemInfo);
            /// <summary>
            /// The expected file size, compared with the file on disk to decide whether an earlier
            /// download can be reused.
            /// </summary>
            protected abstract long GetDownloadSize(IDownloadableItemInfo itemInfo);

            protected DownloadingState(InstallTokenBase parentToken) : base(parentToken)
            {
                _logger = CoreIoc.Provider.Resolve<ILogger<DownloadingState>>();
                _downloadService = CoreIoc.Provider.Resolve<IWebFileDownloadService>();
            }

            public int ProgressBlockGranularity => 42;

            public override InstallState State => InstallState.DownloadInProgress;

            float IOperationProgressCallback.ProgressFrequencyRatio => 0.01f;

            void IOperationProgressCallback.OnProgressChanged(long unitsReceived, long totalUnits)
            {
                // Forwards raw unit counts, which the token turns into DownloadPercentage.
                _parentToken.OnDownloadProgress(unitsReceived, totalUnits);
            }

            void IOperationProgressCallback.OnOperationCompleted(bool wasCancelled, Exception error)
            {
                lock (_downloadingSyncRoot)
                {
                    _isDownloading = false;
                }

                // Three outcomes: success moves through DownloadedState to installing, a cancel
                // returns to AvailableForDownload and reports a stop, and any other error goes to
                // ConnectingState to wait and retry.
                if (!wasCancelled && error == null)
                {
                    SetToDownloadedState();
                }
                else if(wasCancelled)
                {
                    _parentToken.SetState(new AvailableForDownloadState(_parentToken));
                    _parentToken.OnInstallCompleted(wasStopped: true);
                }
                else
                {
                    SetToConnectingState();
                }
            }

            public override void Dispose()
            {
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                base.Dispose();
            }

            public override async Task Start()
            {
                lock (_downloadingSyncRoot)
                {
                    if (_isDownloading)
                        return;

                    _isDownloading = true;
                    _logger.LogInformation("Starting download for '" + _parentToken.ItemInfo.DisplayName + "'...");
                }

                // Only voices with this exact engine id, compared case-insensitively, must pass an
                // installability check and a usage registration before downloading. If either
                // fails, the token ends in InstallFailedState and a notification is shown.
                if (_parentToken.ItemInfo is DownloadableTtsVoiceInfo voice && 
                    string.Equals(voice.EngineId, "63B1AEF5-4AD2-438B-B649-9D8B4DD0AD55", StringComparison.OrdinalIgnoreCase))
                {
                    var installRequirements = CoreIoc.Provider.Resolve<IVoiceInstallationRequirements>();
                    var installable = await installRequirements.CheckAsync(voice).ConfigureAwait(false);
                    if(!installable)
                    {
                        _isDownloading = false;
                        _parentToken.SetState(new InstallFailedState(_parentToken));
                        // Reported as stopped rather than failed, even though the state is Failed.
                        _parentToken.OnInstallCompleted(wasStopped: true);

                        var notification = UINotification.CreateLong(
                            string.Format(Strings.MicrosoftNeural_Notification_DownloadFailed, voice.DisplayName));

                        var dispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
                        var notificationPublishingService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();
                        // The notification is queued on the main thread, because after
                        // ConfigureAwait(false) this code may be running on a thread-pool thread.
                        dispatcher.RequestMainThreadAction(() =>
                        {
                            notificationPublishingService.QueueNotification(notification);
                        });

                        return;
                    }

                    var registrationSucceeded = await CoreIoc.Provider.Resolve<IRoyaltyRegistryService>()
                        .RegisterMicrosoftNeuralVoiceUsageAsync(voice.Name).ConfigureAwait(false);

                    if(!registrationSucceeded)
                    {
                        _isDownloading = false;
                        _parentToken.SetState(new InstallFailedState(_parentToken));
                        _parentToken.OnInstallCompleted(wasStopped: true);

                        var notification = UINotification.CreateLong(
                            string.Format(Strings.MicrosoftNeural_Notification_DownloadFailed, voice.DisplayName));

                        var dispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
                        var notificationPublishingService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();
                        dispatcher.RequestMainThreadAction(() =>
                        {
                            notificationPublishingService.QueueNotification(notification);
                        });

                        return;
                    }
                }

                var itemInfo = _parentToken.ItemInfo;
                var zipFilePath = _parentToken.GetDestinationFilePath(itemInfo);

                // A complete file already at the destination goes straight to DownloadedState
                // without a download.
                if (ItemIsAlreadyDownloaded(itemInfo, zipFilePath))
                {
                    SetToDownloadedState();
                }
                else
                {
                    _cancellationTokenSource = new CancellationTokenSource();

                    // The download runs on the thread pool. Its result arrives later through
                    // OnOperationCompleted, not through this method's return.
                    Task.Run(() => _downloadService.DownloadFile(GetDownloadUrl(itemInfo),
                        zipFilePath,
                        _cancellationTokenSource.Token,
                        true,
                        progressCallback: this,
                        _logger)).FireAndForget(_logger);
                }
            }

            public override void Stop()
            {
                // Only cancels the token. The state change follows when the download service
                // reports the cancel through OnOperationCompleted. If no download was started, the
                // source is null and nothing happens.
                _cancellationTokenSource?.Cancel();
            }

            private bool ItemIsAlreadyDownloaded(IDownloadableItemInfo itemInfo, string zipFilePath)
            {
                var fileStore = CoreIoc.Provider.Resolve<IFileStore>();

                // Both existence and exact size must match, so a partial file of a different size
                // is downloaded again.
                return fileStore.Exists(zipFilePath) && fileStore.GetSize(zipFilePath) == GetDownloadSize(itemInfo);
            }

            protected void SetToConnectingState()
            {
                var state = new ConnectingState(_parentToken);
                _parentToken.SetState(state);
                // ConnectingState.Start returns an already completed task, so it is not awaited.
                state.Start();

                lock (_downloadingSyncRoot)
                {
                    _isDownloading = false;
                }
            }

            protected void SetToDownloadedState()
            {
                var state = new DownloadedState(_parentToken);
                _parentToken.SetState(state);
                // DownloadedState.Start immediately switches to the installing state and returns
                // that state's start task, which is not awaited here.
                state.Start();

                lock (_downloadingSyncRoot)
                {
                    _isDownloading = false;
                }
            }
        }

        /// <summary>
        /// A transient state: Start moves straight on to the subclass's installing state, so
        /// listeners see Downloaded only briefly.
        /// </summary>
        private class DownloadedState : InstallStateBase
        {
            public DownloadedState(InstallTokenBase parentToken) : base(parentToken)
            {
            }

            public override InstallState State => InstallState.Downloaded;

            public override Task Start()
            {
                var installingState = _parentToken.FactoryInstallingState();
                _parentToken.SetState(installingState);
                return installingState.Start();
            }
        }

        /// <summary>
        /// Protected so that subclass states can switch to it. Start does nothing.
        /// </summary>
        protected class InstalledState : InstallStateBase
        {
            public InstalledState(InstallTokenBase parentToken) : base(parentToken)
            {
            }

            public override InstallState State => InstallState.Installed;

            public override Task Start()
            {
                return Task.CompletedTask;
            }
        }

        protected class InstallFailedState : InstallStateBase
        {
            public InstallFailedState(InstallTokenBase parentToken) : base(parentToken)
            {
            }

            public override InstallState State => InstallState.Failed;

            /// <summary>
            /// Starting a failed install retries the download directly, skipping the queued server
            /// check.
            /// </summary>
            public override Task Start()
            {
                var downloadingState = _parentToken.FactoryDownloadingState();
                _parentToken.SetState(downloadingState);
                return downloadingState.Start();
            }

            public override void Stop()
            {
                // Unlike the base Stop, this raises no InstallCompleted.
                _parentToken.SetState(new AvailableForDownloadState(_parentToken));
            }
        }
    }
}
