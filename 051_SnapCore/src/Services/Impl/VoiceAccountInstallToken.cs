/*
 * Installs a voice account whose data arrives as several files, by plugging two custom states into
 * the InstallTokenBase state machine. The downloading state fetches the account's files one at a
 * time into a temp folder built from display name and locale. Each file's completion callback
 * starts the next, and the token moves to its downloaded state after the last. The installing
 * state rebuilds the same folder path and hands it to the TTS manager with an adapter that
 * extracts every part zip. Its completion callback sets the final state, deletes the folder and
 * reports completion. Both states derive the folder path identically, so they must change
 * together.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts;

namespace Snap.Core.Services.Impl
{
    public class VoiceAccountInstallToken : InstallTokenBase
    {
        private readonly ILogger _logger;

        public VoiceAccountInstallToken(DownloadableVoiceAccountInfo downloadableVoiceAccountInfo)
            : base(downloadableVoiceAccountInfo)
        {
            // Resolved from the global container at construction, so the container must be set up
            // before any token is created.
            _logger = CoreIoc.Provider.Resolve<ILogger<VoiceAccountInstallToken>>();
        }

        protected override ILogger Logger => _logger;

        /// <summary>
        /// The downloading state places parts under its own temp folder, so there is no single
        /// destination file, and any call throws.
        /// </summary>
        public override string GetDestinationFilePath(IDownloadableItemInfo itemInfo)
        {
            throw new InvalidOperationException("developer error: this should not be getting called.");
        }

        protected override Task<bool> CanReachDownloadServer(int timeout, CancellationToken cancellationToken)
        {
            // Reachability here is only a general connectivity check. The timeout and token are
            // not used, and no file URL is probed.
            if (!(ItemInfo is DownloadableVoiceAccountInfo))
            {
                return Task.FromResult(false);
            }

            var connectionStatusService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
            return Task.FromResult(connectionStatusService.IsWebConnectionAvailable());
        }

        /// <summary>
        /// Left empty: the download folder is removed by the installing state's completion
        /// callback, and leftovers are cleared by the next Start.
        /// </summary>
        public override void DeleteDownloadedFile(IDownloadableItemInfo itemInfo)
        {
        }

        protected override InstallStateBase FactoryDownloadingState()
        {
            return new DownloadableVoiceAccountInfoDownloadingState(this);
        }

        protected override InstallStateBase FactoryInstallingState()
        {
            return new DownloadableVoiceAccountInfoInstallingState(this);
        }

        /// <summary>
        /// Downloads every file of the account in sequence, chaining each next download from the
        /// previous one's completion callback instead of awaiting it.
        /// </summary>
        private class DownloadableVoiceAccountInfoDownloadingState : DownloadingState
        {
            /// <summary>
            /// Bound to one part index so the completion callback knows which file finished and
            /// which to start next.
            /// </summary>
            private class VoiceAccountDataDownloadProgressHandler : IOperationProgressCallback
            {
                private readonly DownloadableVoiceAccountInfoDownloadingState _owner;
                private readonly int _part;

                public VoiceAccountDataDownloadProgressHandler(DownloadableVoiceAccountInfoDownloadingState owner, int part)
                {
                    _owner = owner;
                    _part = part;
                }

                public float ProgressFrequencyRatio => 0.01f;

                public void OnProgressChanged(long unitsReceived, long totalUnits)
                {
                    // The part index is not used for progress, so the parent receives the raw
                    // figures for whichever file is currently downloading.
                    _owner.DownloadProgressUpdate(unitsReceived, totalUnits, _part);
                }

                public void OnOperationCompleted(bool wasCancelled, Exception error)
                {
                    _owner.DownloadProgressComplete(wasCancelled, error, _part);
                }
            }

            /// <summary>
            /// Serialises progress and completion callbacks, which arrive from download tasks on
            /// pool threads.
            /// </summary>
            private readonly object _lock;

            private readonly ILogger _logger;
            /// <summary>
            /// Non-null while a download chain is running; Start checks it to avoid starting a
            /// second chain.
            /// </summary>
            private CancellationTokenSource _cts;
            private string _dataDownloadPath;
            private IReadOnlyList<DownloadableFile> _files;

            public DownloadableVoiceAccountInfoDownloadingState(InstallTokenBase parentToken)
                : base(parentToken)
            {
                _lock = new object();
                _logger = CoreIoc.Provider.Resolve<ILogger<DownloadableVoiceAccountInfoDownloadingState>>();
            }

            protected override string GetDownloadUrl(IDownloadableItemInfo itemInfo)
            {
                throw new InvalidOperationException("developer error: this should not be getting called.");
            }

            protected override long GetDownloadSize(IDownloadableItemInfo itemInfo)
            {
                throw new InvalidOperationException("developer error: this should not be getting called.");
            }

            /// <summary>
            /// Cancels any running download before the base disposes, so an in-flight file reports
            /// a cancelled completion rather than continuing.
            /// </summary>
            public override void Dispose()
            {
                if (_cts != null)
                {
                    _cts.Cancel();
                    _cts.Dispose();
                    _cts = null;
                }

                base.Dispose();
            }

            public override Task Start()
            {
                var accountInfo = _parentToken.ItemInfo as DownloadableVoiceAccountInfo;
                if (accountInfo == null)
                {
                    throw new NotImplementedException($"Error: Cannot start downloading voice. {_parentToken.ItemInfo.DisplayName} is not of type {typeof(DownloadableVoiceAccountInfo)}");
                }

                // A second Start while a chain is running is a no-op.
                if (_cts != null)
                {
                    return Task.CompletedTask;
                }

                _cts = new CancellationTokenSource();

                // download the files...
                var accountData = accountInfo.Source;
                var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
                _dataDownloadPath = Path.Combine(appPaths.TempDir, accountData.DisplayName, accountData.Locale,
                    "download");
                // folder is deleted when download is cancelled or finished, in which case, it is fine to delete it now
                if (Directory.Exists(_dataDownloadPath))
                {
                    Directory.Delete(_dataDownloadPath, true);
                }

                Directory.CreateDirectory(_dataDownloadPath);

                // Snapshotting the files gives stable indexes while chained callbacks look up
                // later parts.
                _files = accountData.Files.ToList();

                // Starts only part 0; each later part is started from DownloadProgressComplete, so
                // only one file downloads at a time.
                DownloadFile(0);

                // Returns before any file is fetched; the outcome is reported only through state
                // changes on the parent token.
                return Task.CompletedTask;
            }

            public override void Stop()
            {
                if (_cts != null)
                {
                    _cts.Cancel();
                    _cts.Dispose();
                    _cts = null;
                }
            }

            private void DownloadFile(int idx)
            {
                // An index past the end means every part has finished. With an empty file list
                // this is reached straight from Start, and the token goes directly to downloaded.
                // Clearing _cts lets a later Start run again.
                if (idx >= _files.Count)
                {
                    _cts = null;
                    SetToDownloadedState();
                    return;
                }

                // Parts are saved as part0.zip, part1.zip and so on, because the installing
                // adapter picks up every *.zip in this folder.
                var dataPath = Path.Combine(_dataDownloadPath, $"part{idx}.zip");
                var downloadService = CoreIoc.Provider.Resolve<IWebFileDownloadService>();
                // Runs on the thread pool, and the task is not observed; success, failure and
                // cancellation all arrive through the progress handler.
                Task.Run(() => downloadService.DownloadFile(_files[idx].Url.AbsoluteUri, dataPath, _cts.Token, false,
                    new VoiceAccountDataDownloadProgressHandler(this, idx), _logger));
            }

            private void DownloadProgressUpdate(long unitsReceived, long totalUnits, int part)
            {
                lock (_lock)
                {
                    _parentToken.OnDownloadProgress(unitsReceived, totalUnits);
                }
            }

            private void DownloadProgressComplete(bool wasCancelled, Exception error, int part)
            {
                lock (_lock)
                {
                    // A clean finish chains straight to the next part, still inside the lock.
                    if (!wasCancelled && error == null)
                    {
                        DownloadFile(part + 1);
                        return;
                    }

                    // Cancellation returns the token to available-for-download and reports
                    // completion as stopped. Any other error hands the token to the base
                    // connecting state.
                    if (wasCancelled)
                    {
                        _parentToken.SetState(new AvailableForDownloadState(_parentToken));
                        _parentToken.OnInstallCompleted(true);
                    }
                    else
                    {
                        SetToConnectingState();
                    }
                }
            }
        }

        private class DownloadableVoiceAccountInfoInstallingState : InstallStateBase
        {
            /// <summary>
            /// Presents the multi-part download folder to the TTS manager as if it were one zip:
            /// zipFilePath is treated as a directory and each part inside it is extracted.
            /// </summary>
            private class VoiceAccountDataZipAdapter : ITtsZipFileService
            {
                /// <summary>
                /// Forwards progress as-is but forwards only one completion: after the last file,
                /// or at the first cancellation or error.
                /// </summary>
                private class CallbackAdapter : IOperationProgressCallback
                {
                    private readonly ITtsOperationProgressCallback _destination;
                    private readonly int _numFiles;
                    private int _fileCount;

                    public CallbackAdapter(ITtsOperationProgressCallback destination, int numFiles)
                    {
                        _destination = destination;
                        _numFiles = numFiles;
                    }

                    /// <summary>
                    /// Without a destination the ratio is 0.
                    /// </summary>
                    public float ProgressFrequencyRatio => _destination?.ProgressFrequencyRatio ?? 0;

                    public void OnProgressChanged(long unitsReceived, long totalUnits)
                    {
                        _destination?.OnProgressChanged(unitsReceived, totalUnits);
                    }

                    public void OnOperationCompleted(bool wasCancelled, Exception error)
                    {
                        _fileCount++;
                        // For example, with 3 files the first two clean completions are swallowed
                        // and the third is forwarded. A cancellation or error on the first file is
                        // forwarded immediately.
                        if (!wasCancelled && error == null && _fileCount != _numFiles)
                        {
                            return;
                        }

                        _destination?.OnOperationCompleted(wasCancelled, error);
                    }
                }

                private readonly VoiceAccountData _data;

                public VoiceAccountDataZipAdapter(VoiceAccountData data)
                {
                    _data = data;
                }

                public IEnumerable<string> ExtractZipFile(string zipFilePath, string extractPath, CancellationToken cancellationToken,
                    ITtsOperationProgressCallback progressCallback = null)
                {
                    var result = new List<string>();

                    // Every part extracts into extractPath/DisplayName/Locale, mirroring how the
                    // download folder is named.
                    var destinationPath = Path.Combine(extractPath, _data.DisplayName, _data.Locale);
                    // Collects every part zip in the download folder.
                    var files = Directory.GetFiles(zipFilePath, "*.zip");
                    IOperationProgressCallback callbackAdapter = null;
                    if (!(progressCallback is null))
                    {
                        // The completion counter is sized to the number of part files found, and
                        // is created only when the caller supplied a callback.
                        callbackAdapter = new CallbackAdapter(progressCallback, files.Length);
                    }

                    foreach (var zipFile in files)
                    {
                        var extractedFiles = CoreIoc.Provider.Resolve<IZipFileService>().ExtractZipFile(zipFile, destinationPath,
                            cancellationToken, callbackAdapter);
                        // Stops at the first part that yields no files; later parts are skipped,
                        // and the result holds only the earlier extractions.
                        if (!extractedFiles.Any())
                        {
                            break;
                        }

                        result.AddRange(extractedFiles);
                    }

                    return result;
                }
            }

            /// <summary>
            /// Resolved from the container when the state is created.
            /// </summary>
            private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<DownloadableVoiceAccountInfoInstallingState>>();

            public DownloadableVoiceAccountInfoInstallingState(InstallTokenBase parentToken)
                : base(parentToken)
            {
            }

            public override InstallState State => InstallState.InstallInProgress;

            public override Task Start()
            {
                var accountInfo = _parentToken.ItemInfo as DownloadableVoiceAccountInfo;
                if (accountInfo == null)
                {
                    throw new NotImplementedException($"Error: Cannot start installing voice. {_parentToken.ItemInfo.DisplayName} is not of type {typeof(DownloadableVoiceAccountInfo)}");
                }

                var accountData = accountInfo.Source;
                var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();

                // Must match the path built by the downloading state's Start, or the existence
                // check below sends the token to failed.
                var dataDownloadPath = Path.Combine(appPaths.TempDir, accountData.DisplayName, accountData.Locale,
                    "download");
                // Sets the failed state and returns without starting the TTS manager.
                if (!Directory.Exists(dataDownloadPath))
                {
                    _logger.LogError("Voice data not downloaded where expected");
                    _parentToken.SetState(new InstallFailedState(_parentToken));
                    return Task.CompletedTask;
                }

                try
                {
                    // The completion delegate runs when the TTS manager finishes. It sets
                    // Installed or InstallFailed, then deletes the download folder on both
                    // outcomes and reports a completion that was not stopped. Exceptions are
                    // logged so they do not escape the callback.
                    var progCb = new ConcreteProgressOperationCallback<bool>(
                        1.0f,
                        null,
                        (wasCancelled, error, success) =>
                        {
                            try
                            {
                                if (success)
                                {
                                    _parentToken.SetState(new InstalledState(_parentToken));
                                }
                                else
                                {
                                    _logger.LogError(error, "TTS Manager failed to install voice.");
                                    _parentToken.SetState(new InstallFailedState(_parentToken));
                                }

                                Directory.Delete(dataDownloadPath, true);
                                _parentToken.OnInstallCompleted(wasStopped: false);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Failed to install voice.");
                            }
                        });
                    // CancellationToken.None means this install cannot be cancelled from here. The
                    // call is fire-and-forget, so Start returns at once and the result arrives
                    // only through progCb.
                    CoreIoc.Provider.Resolve<ITtsMngr>().InstallVoiceAsync(accountInfo.EngineId, dataDownloadPath, new VoiceAccountDataZipAdapter(accountData),
                            progCb.ToTtsProgressCallbackT(),
                            CancellationToken.None)
                        .FireAndForget(_logger);
                }
                catch (Exception ex)
                {
                    // Catches only exceptions thrown synchronously while starting the install, not
                    // failures reported later.
                    _logger.LogError(ex, "Failure during voice installation.");
                }

                return Task.CompletedTask;
            }
        }
    }
}
