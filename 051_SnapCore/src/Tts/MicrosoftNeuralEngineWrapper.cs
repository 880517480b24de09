/*
 * Wraps a Microsoft Neural engine so that the engine is created on first use and every member
 * forwards to it. MicrosoftNeuralFactory builds the engine from suppliers for a voice path
 * provider and the audio streamer factory, plus the logger factory. The nested path provider
 * points the engine at a single user voices folder under the app's user data directory. That
 * folder is created when the wrapper is constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.IO;
using Snap.Core.Services;
using Briteza.Shared.Common;
using Briteza.Tts;
using Briteza.Tts.MicrosoftNeural;

namespace Snap.Core.Tts;

internal sealed class MicrosoftNeuralEngineWrapper : IMicrosoftNeuralEngine
{
    private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
    private readonly Lazy<LifetimeContext<IMicrosoftNeuralEngine>> _impl;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IMicrosoftNeuralVoicePathProvider _ttsVoicePathProvider;

    public MicrosoftNeuralEngineWrapper(ILoggerFactory loggerFactory, ITtsAudioStreamerFactory audioStreamerFactory,
        IAppPaths appPaths, IFileStore fileStore)
    {
        _loggerFactory = loggerFactory;
        // The path provider is built eagerly, so the voices folder exists after construction even
        // if the engine is never used.
        _ttsVoicePathProvider = new MicrosoftNeuralVoicePathProvider(appPaths, fileStore);
        _audioStreamerFactory = audioStreamerFactory;
        _impl = new Lazy<LifetimeContext<IMicrosoftNeuralEngine>>(FactoryEngine);
    }

    public TtsEngineInfo Info => Impl.Info;

    /// <summary>
    /// Reading Impl forces the Lazy, so Info and every forwarding member create the engine on first
    /// access.
    /// </summary>
    private IMicrosoftNeuralEngine Impl => _impl.Value.Value;

    /// <summary>
    /// Dispose also goes through the Lazy, so calling it before any other member creates the engine
    /// and then disposes its context.
    /// </summary>
    public void Dispose() => _impl.Value.Dispose();

    public bool CanUninstallVoice(TtsVoiceInfo voiceInfo) => Impl.CanUninstallVoice(voiceInfo);

    public ITtsVoice FactoryVoice(TtsVoiceInfo info) => Impl.FactoryVoice(info);

    public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo) => Impl.GetPreferredPreviewText(voiceInfo);

    public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken) => Impl.GetVoicesAsync(cancellationToken);

    public Task<TtsVoiceInfo> InstallVoiceAsync(string? voiceDataLocation, ITtsZipFileService? zipFileService, ITtsOperationProgressCallback<bool>? progressCallback, CancellationToken cancellationToken)
        => Impl.InstallVoiceAsync(voiceDataLocation, zipFileService, progressCallback, cancellationToken);

    public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo) => Impl.UninstallVoiceAsync(voiceInfo);

    private LifetimeContext<IMicrosoftNeuralEngine> FactoryEngine()
    {
        // The suppliers return fields that are already set, because the Lazy cannot run before the
        // constructor finishes.
        return MicrosoftNeuralFactory.CreateEngine(() => _ttsVoicePathProvider, () => _audioStreamerFactory, _loggerFactory);
    }

    private sealed class MicrosoftNeuralVoicePathProvider : IMicrosoftNeuralVoicePathProvider
    {
        private readonly IAppPaths _appPaths;
        private readonly IFileStore _fileStore;
        private readonly string _installLocation;

        public MicrosoftNeuralVoicePathProvider(IAppPaths appPaths, IFileStore fileStore)
        {
            _appPaths = appPaths;
            _fileStore = fileStore;
            // For example, with UserDataDir "D", voices live under
            // D/Voices/MicrosoftNeural/Voices, with the platform's separator.
            _installLocation = Path.Combine(_appPaths.UserDataDir, "Voices", "MicrosoftNeural", "Voices");
            _fileStore.EnsureFolderExists(_installLocation);
        }

        public IEnumerable<VoicePath> GetVoicePaths()
        {
            // Only this one location is reported, and it is marked as a user path.
            yield return new VoicePath(_installLocation, VoicePathType.User);
        }
    }
}
