/*
 * Forwards every ElevenLabs engine call to an engine that is created on first use.
 * ElevenLabsFactory builds that engine once from the audio streamer factory, the options provider
 * and the logger factory. It is held in a LifetimeContext whose Value is the engine and whose
 * Dispose releases it. Every member reaches the engine through Impl, so the first call to any
 * member creates it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Briteza.Shared.Common;
using Briteza.Tts;
using Briteza.Tts.ElevenLabs;

namespace Snap.Core.Tts;

public sealed class ElevenLabsEngineWrapper : IElevenLabsEngine
{
    private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
    private readonly Lazy<LifetimeContext<IElevenLabsEngine>> _impl;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IElevenLabsOptionsProvider _optionsProvider;

    public ElevenLabsEngineWrapper(ILoggerFactory loggerFactory, ITtsAudioStreamerFactory audioStreamerFactory, IElevenLabsOptionsProvider optionsProvider)
    {
        _loggerFactory = loggerFactory;
        _audioStreamerFactory = audioStreamerFactory;
        _optionsProvider = optionsProvider;
        // The factory method runs only once, on the first read of _impl.Value, and the Lazy caches
        // the resulting context for the rest of the wrapper's lifetime.
        _impl = new Lazy<LifetimeContext<IElevenLabsEngine>>(FactoryEngine);
    }

    public TtsEngineInfo Info => Impl.Info;

    /// <summary>
    /// Reading Impl forces the Lazy, so even the Info property creates the engine the first time it
    /// is accessed.
    /// </summary>
    private IElevenLabsEngine Impl => _impl.Value.Value;

    /// <summary>
    /// Dispose also goes through the Lazy, so calling it before any other member first creates the
    /// engine and then disposes its context.
    /// </summary>
    public void Dispose() => _impl.Value.Dispose();
    public Task<ElevenLabsApiScopes> ValidateApiKeyAsync(CancellationToken cancellationToken = default) => Impl.ValidateApiKeyAsync(cancellationToken);

    public Task<IElevenLabsUserInfo> GetUserInfoAsync(CancellationToken cancellationToken = default) => Impl.GetUserInfoAsync(cancellationToken);

    public bool CanUninstallVoice(TtsVoiceInfo voiceInfo) => Impl.CanUninstallVoice(voiceInfo);

    public ITtsVoice FactoryVoice(TtsVoiceInfo info) => Impl.FactoryVoice(info);

    public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo) => Impl.GetPreferredPreviewText(voiceInfo);

    public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken) => Impl.GetVoicesAsync(cancellationToken);

    public Task<TtsVoiceInfo> InstallVoiceAsync(string? voiceDataLocation, ITtsZipFileService? zipFileService, ITtsOperationProgressCallback<bool>? progressCallback, CancellationToken cancellationToken)
        => Impl.InstallVoiceAsync(voiceDataLocation, zipFileService, progressCallback, cancellationToken);

    public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo) => Impl.UninstallVoiceAsync(voiceInfo);

    private LifetimeContext<IElevenLabsEngine> FactoryEngine()
    {
        // The factory receives suppliers rather than instances. The fields they return are set in
        // the constructor, before the Lazy can run.
        return ElevenLabsFactory.CreateEngine(() => _audioStreamerFactory, () => _optionsProvider, _loggerFactory);
    }
}
