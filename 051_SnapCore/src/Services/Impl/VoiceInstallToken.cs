/*
 * Installs a single-file TTS voice through the InstallTokenBase state machine. The base
 * downloading state is given the voice's binary URL and size, and the file lives in a temp Voices
 * folder under a name derived from that URL. The installing state recomputes the same path and
 * passes it to the TTS manager with the registered zip service. When the manager finishes, the
 * state records analytics on success, sets installed or failed, deletes the download through the
 * token and reports completion. Services are resolved once in the token's constructor and passed
 * directly to the installing state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.MixPanel;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Briteza.Tts;

namespace Snap.Core.Services.Impl
{
    public class VoiceInstallToken : InstallTokenBase
    {
        private readonly IAppPaths _appPaths;
        private readonly IFileStore _fileStore;
        private readonly ILogger _logger;
        private readonly IMixPanelService _mixPanelService;
        private readonly ITtsEngineRegistry _ttsEngineRegistry;
        private readonly ITtsMngr _ttsMngr;
        private readonly IWebConnectionStatusService _webConnectionStatusService;

        public VoiceInstallToken(DownloadableTtsVoiceInfo voiceInfo)
            : base(voiceInfo)
        {
            // Every service comes from the global container at construction, so the container must
            // be configured before a token is created.
            _logger = CoreIoc.Provider.Resolve<ILogger<VoiceInstallToken>>();
            _appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            _fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            _mixPanelService = CoreIoc.Provider.Resolve<IMixPanelService>();
            _ttsEngineRegistry = CoreIoc.Provider.Resolve<ITtsEngineRegistry>();
            _ttsMngr = CoreIoc.Provider.Resolve<ITtsMngr>();
            _webConnectionStatusService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
        }

        protected override ILogger Logger => _logger;

        public override string GetDestinationFilePath(IDownloadableItemInfo info)
        {
            // A non-voice item gets an empty path.
            if (!(info is DownloadableTtsVoiceInfo voiceInfo))
            {
                return "";
            }

            var dir = _fileStore.PathCombine(_appPaths.TempDir, "Voices");
            // Each call creates the Voices folder if needed, so the folder exists for both
            // download and install.
            _fileStore.EnsureFolderExists(dir);
            // The file name depends only on the binary URL, so the installing state can call this
            // method again and reach the same file without storing the path.
            return _fileStore.PathCombine(dir, voiceInfo.VoiceBinaryUrl.GetMD5HashString());
        }

        protected override InstallStateBase FactoryInstallingState()
        {
            // The installing state receives its services by constructor rather than resolving them
            // itself.
            return new DownloadableTtsVoiceInfoInstallingState(CoreIoc.Provider.Resolve<ILogger<DownloadableTtsVoiceInfoInstallingState>>(),
                this,
                _mixPanelService,
                _ttsEngineRegistry,
                _ttsMngr);
        }

        protected override InstallStateBase FactoryDownloadingState()
        {
            return new DownloadableTtsVoiceInfoDownloadingState(this);
        }

        protected override Task<bool> CanReachDownloadServer(int timeout, CancellationToken cancellationToken)
        {
            if (!(ItemInfo is DownloadableTtsVoiceInfo voiceInfo))
            {
                return Task.FromResult(false);
            }

            // Probes the host of the voice's binary URL with the caller's timeout and token.
            return _webConnectionStatusService.CanReachHost(voiceInfo.VoiceBinaryUrl, timeout, cancellationToken);
        }

        private class DownloadableTtsVoiceInfoInstallingState : InstallStateBase
        {
            private readonly ILogger<DownloadableTtsVoiceInfoInstallingState> _logger;
            private readonly IMixPanelService _mixPanelService;
            private readonly ITtsEngineRegistry _ttsEngineRegistry;
            private readonly ITtsMngr _ttsMngr;

            public DownloadableTtsVoiceInfoInstallingState(
                ILogger<DownloadableTtsVoiceInfoInstallingState> logger,
                InstallTokenBase parentToken,
                IMixPanelService mixPanelService,
                ITtsEngineRegistry ttsEngineRegistry,
                ITtsMngr ttsMngr)
                : base(parentToken)
            {
                _logger = logger;

                _mixPanelService = mixPanelService;
                _ttsEngineRegistry = ttsEngineRegistry;
                _ttsMngr = ttsMngr;
            }

            public override InstallState State => InstallState.InstallInProgress;

            public override Task Start()
            {
                var voiceInfo = _parentToken.ItemInfo as DownloadableTtsVoiceInfo;
                if (voiceInfo == null)
                {
                    // Only DownloadableTtsVoiceInfo items can be installed here; anything else
                    // throws.
                    throw new NotImplementedException(
                        $"Error: Cannot start installing voice. {_parentToken.ItemInfo.DisplayName} is NOT of type {typeof(DownloadableTtsVoiceInfo)}");
                }

                // The completion delegate runs when the TTS manager finishes. It records analytics
                // only on success, sets Installed or InstallFailed, then deletes the downloaded
                // file on both outcomes and reports a completion that was not stopped. Exceptions
                // are logged so they do not escape the callback.
                var progCb = new ConcreteProgressOperationCallback<bool>(
                    1.0f,
                    null,
                    (wasCancelled, error, success) =>
                    {
                        try
                        {
                            if (success)
                            {
                                _mixPanelService.TrackVoiceInstalled(_logger, voiceInfo.ToTtsVoiceInfo(), _ttsEngineRegistry);
                                _parentToken.SetState(new InstalledState(_parentToken));
                            }
                            else
                            {
                                _logger.LogError(error, "TTS Manager failed to install voice.");
                                _parentToken.SetState(new InstallFailedState(_parentToken));
                            }

                            _parentToken.DeleteDownloadedFile(_parentToken.ItemInfo);
                            _parentToken.OnInstallCompleted(wasStopped: false);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Failed to install voice.");
                        }
                    });
                try
                {
                    // The path is recomputed from the voice info and matches where the download
                    // was saved. The call is fire-and-forget with CancellationToken.None, so Start
                    // returns before installation finishes.
                    _ttsMngr.InstallVoiceAsync(voiceInfo.EngineId,
                            _parentToken.GetDestinationFilePath(voiceInfo),
                            CoreIoc.Provider.Resolve<ITtsZipFileService>(),
                            progCb.ToTtsProgressCallbackT(),
                            CancellationToken.None)
                        .FireAndForget(_logger);
                }
                catch (Exception ex)
                {
                    // Catches only exceptions thrown synchronously while starting the install.
                    _logger.LogError(ex, "Failure during voice installation.");
                }

                return Task.CompletedTask;
            }
        }

        private class DownloadableTtsVoiceInfoDownloadingState : DownloadingState
        {
            public DownloadableTtsVoiceInfoDownloadingState(InstallTokenBase parentToken)
                : base(parentToken)
            {
            }

            protected override string GetDownloadUrl(IDownloadableItemInfo itemInfo)
            {
                // A non-voice item yields an empty URL, and GetDownloadSize below yields 0 for it.
                if (!(itemInfo is DownloadableTtsVoiceInfo voiceInfo))
                {
                    return "";
                }

                return voiceInfo.VoiceBinaryUrl;
            }

            protected override long GetDownloadSize(IDownloadableItemInfo itemInfo)
            {
                if (!(itemInfo is DownloadableTtsVoiceInfo voiceInfo))
                {
                    return 0;
                }

                return voiceInfo.VoiceBinaryFileSizeInBytes;
            }
        }
    }
}
