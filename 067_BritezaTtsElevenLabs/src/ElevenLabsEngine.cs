/*
 * Adapts the ElevenLabs service to the generic TTS engine interface. The constructor builds one
 * internal client with the injected speech cache, and every voice made by FactoryVoice receives
 * that same client, options provider, text normalizer and audio streamer factory. GetVoicesAsync
 * fetches the service's voices and converts each into a TtsVoiceInfo, deriving age, gender and
 * language from the voice's labels and flagging cloned voices. Installing and uninstalling voices
 * are not supported: those methods return null or false and change nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Briteza.Tts.ElevenLabs.Caching;
using Briteza.Tts.ElevenLabs.Internal;
using Briteza.Tts.ElevenLabs.Internal.Models.Voices;
using VoiceData = Briteza.Tts.ElevenLabs.Internal.Models.Voices.VoiceData;

namespace Briteza.Tts.ElevenLabs;

internal sealed class ElevenLabsEngine : IElevenLabsEngine
{
    private readonly ILoggerFactory _loggerFactory;
    private readonly IElevenLabsOptionsProvider _optionsProvider;
    private readonly ILogger<ElevenLabsEngine> _logger;
    private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
    private readonly IElevenLabsSpeechTextNormalizer _speechTextNormalizer;
    /// <summary>
    /// Shared by the engine and every voice created through FactoryVoice; the engine owns it and
    /// disposes it in Dispose.
    /// </summary>
    private readonly Internal.ElevenLabsClient _client;

    public ElevenLabsEngine(
        ILoggerFactory loggerFactory,
        IElevenLabsOptionsProvider optionsProvider,
        ITtsAudioStreamerFactory audioStreamerFactory,
        ISpeechCache speechCache,
        IElevenLabsSpeechTextNormalizer speechTextNormalizer)
    {
        _loggerFactory = loggerFactory;
        _optionsProvider = optionsProvider;
        _logger = loggerFactory.CreateLogger<ElevenLabsEngine>();
        _audioStreamerFactory = audioStreamerFactory;
        _speechTextNormalizer = speechTextNormalizer;

        Info = new TtsEngineInfo
        {
            DisplayName = "ElevenLabs",
            Manufacturer = "ElevenLabs",
            Name = "ElevenLabs TTS",
            Version = "1",
            Uid = "3639BEDB-E939-44CB-9A5B-558CCA3A1439",
        };

        // The speech cache is passed only to the client, so caching is handled there rather than
        // in the engine.
        _client = new Internal.ElevenLabsClient(_loggerFactory, optionsProvider, speechCache);
    }

    public TtsEngineInfo Info { get; }

    /// <summary>
    /// Voices built by FactoryVoice still reference this client after it has been disposed here.
    /// </summary>
    public void Dispose() => _client.Dispose();

    public Task<ElevenLabsApiScopes> ValidateApiKeyAsync(CancellationToken cancellationToken) => _client.ValidateApiKeyAsync(cancellationToken);

    public Task<IElevenLabsUserInfo?> GetUserInfoAsync(CancellationToken cancellationToken = default)
    {
        return _client.GetUserAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
    {
        var result = new List<TtsVoiceInfo>();
        var voices = await _client.GetVoicesAsync(cancellationToken).ConfigureAwait(false);

        foreach (var voice in voices)
        {
            // Checked once per voice, so cancellation during mapping throws
            // OperationCanceledException instead of returning a partial list.
            cancellationToken.ThrowIfCancellationRequested();
            var voiceInfo = new TtsVoiceInfo
            {
                Age = ElevenLabsAgeMapping(voice.Labels.TryGetValue("age", out var age) ? age : null),
                DisplayName = voice.Name,
                EngineUid = Info.Uid,
                Gender = ElevenLabsGenderMapping(voice.Labels.TryGetValue("gender", out var gender) ? gender : null),
                Key = voice.VoiceId,
                Language = voice.VerifiedLanguages.FirstOrDefault(l => !string.IsNullOrWhiteSpace(l.Locale))?.Locale ??
                           voice.VerifiedLanguages.FirstOrDefault(l => !string.IsNullOrWhiteSpace(l.Language))?.Language ??
                           DetermineLanguage(voice.Labels) ??
                           DetermineLanguage(voice.Sharing?.Labels),
                Quality = VoiceQuality.Computer,
                Traits = VoiceTraits.Standard,
            };

            // Cloned voices keep the Standard trait and also gain NoTtsDownload.
            if (voice.Category == VoiceCategory.Cloned)
            {
                voiceInfo.Traits |= VoiceTraits.NoTtsDownload;
            }

            result.Add(voiceInfo);
        }

        return result;
    }

    public ITtsVoice FactoryVoice(TtsVoiceInfo info)
    {
        _logger.LogTrace("Creating voice from {info}", info);

        return new Internal.ElevenLabsVoice(info, _client, _audioStreamerFactory, _optionsProvider, _speechTextNormalizer, _loggerFactory);
    }

    public Task<TtsVoiceInfo?> InstallVoiceAsync(
        string voiceDataLocation,
        ITtsZipFileService zipFileService,
        ITtsOperationProgressCallback<bool> progressCallback,
        CancellationToken cancellationToken)
    {
        // Not supported - you cannot install voices or languages
        return Task.FromResult<TtsVoiceInfo?>(null);
    }

    /// <inheritdoc />
    public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
    {
        return false;
    }

    /// <inheritdoc />
    public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
    {
        return Task.FromResult(false);
    }

    public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
    {
        return string.Empty;
    }

    private static VoiceGender ElevenLabsGenderMapping(string? gender)
    {
        // Matching ignores case, so "Female" maps to Female. A missing label or any unlisted value
        // maps to Unknown.
        return gender?.ToLowerInvariant() switch
        {
            "female" => VoiceGender.Female,
            "male" => VoiceGender.Male,
            _ => VoiceGender.Unknown,
        };
    }

    private static VoiceAge ElevenLabsAgeMapping(string? age)
    {
        // Both "young" and "middle_aged" map to Adult, so the service's age categories are
        // collapsed onto fewer values.
        return age?.ToLowerInvariant() switch
        {
            "adolescent" => VoiceAge.Child,
            "young" => VoiceAge.Adult,
            "middle_aged" => VoiceAge.Adult,
            "old" => VoiceAge.Senior,
            _ => VoiceAge.Unknown,
        };
    }

    /// <summary>
    /// Returns null for null labels, so the caller can fall through to its next source.
    /// </summary>
    private static string? DetermineLanguage(Dictionary<string, string>? labels)
    {
        if (labels is null)
        {
            return null;
        }

        // Precedence is locale, then language, then accent; a present but blank locale or language
        // is skipped.
        if (labels.TryGetValue("locale", out var locale) && !string.IsNullOrWhiteSpace(locale))
        {
            return locale;
        }

        if (labels.TryGetValue("language", out var language) && !string.IsNullOrWhiteSpace(language))
        {
            return language;
        }

        // Unlike the gender and age mappings, accent matching is case-sensitive, so "British"
        // yields null. A present but unlisted accent also returns null without checking anything
        // else.
        if (labels.TryGetValue("accent", out var accent))
        {
            return accent switch
            {
                "american" => "en-US",
                "us-southern" => "en-US",
                "british" => "en-GB",
                "irish" => "en-IE",
                "italian" => "it-IT",
                "swedish" => "sv-SE",
                "australian" => "en-AU",
                _ => null,
            };
        }

        return null;
    }
}
