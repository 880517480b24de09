/*
 * Reports a voice install with the voice's name, its language and its engine kind. The tracking
 * task is handed to FireAndForget with the logger and is not awaited.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Briteza.Tts;
using Snap.Core.Tts;
using Snap.Core.Utilities;

namespace Snap.Core.MixPanel;

/// <summary>
/// Tracks voice download/install.
/// </summary>
public static class MixPanelVoiceInstallExtensions
{
    /// <summary>
    /// A null voiceInfo gives null name and language and passes a null engine UID to the registry.
    /// </summary>
    public static void TrackVoiceInstalled(
        this IMixPanelService service, ILogger logger, TtsVoiceInfo voiceInfo, ITtsEngineRegistry engineRegistry)
        => service.TrackEventAsync(
            MixPanelEvents.VoiceInstalled,
            new Dictionary<string, object>
            {
                { "voice_name", voiceInfo?.DisplayName },
                { "voice_language", voiceInfo?.Language },
                { "engine_kind", engineRegistry.GetEngineKind(voiceInfo?.EngineUid).ToMixPanelEventProperty() },
            }).FireAndForget(logger);
}
