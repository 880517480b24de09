using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Snap.Core.Tts;
using Snap.Core.Utilities;

namespace Snap.Core.MixPanel;

/// <summary>
/// Tracks cloud voice engine account login/logout.
/// </summary>
/// <remarks>
/// Sign-up and login are not distinguished; both are reported as a login.
/// </remarks>
public static class MixPanelVoiceAccountExtensions
{
    /// <summary>
    /// TrackVoiceInstalled writes the literal "engine_kind", so the two must stay in sync.
    /// </summary>
    public const string VoiceEngineKindPropertyName = "engine_kind";

    // `success` is the *outcome* of the sign-in attempt, tracked as a dimension on the
    // event rather than fanned out to several MixPanel event names:
    //   true  → user signed in
    //   false → sign-in was cancelled or failed
    //   null  → login not applicable (logout event)
    public static void TrackElevenLabsLogin(
        this IMixPanelService service, ILogger logger, bool success)
        => TrackVoiceAccount(service, logger, TtsEngineKind.ElevenLabs.ToMixPanelEventProperty(), "login", success);

    /// <summary>
    /// Logout sends success as an explicit JSON null rather than leaving the key out.
    /// </summary>
    public static void TrackElevenLabsLogout(this IMixPanelService service, ILogger logger)
        => TrackVoiceAccount(service, logger, TtsEngineKind.ElevenLabs.ToMixPanelEventProperty(), "logout", null);

    public static void TrackWelderiaMovLogin(
        this IMixPanelService service, ILogger logger, bool success)
        => TrackVoiceAccount(service, logger, TtsEngineKind.WelderiaMov.ToMixPanelEventProperty(), "login", success);

    public static void TrackWelderiaMovLogout(this IMixPanelService service, ILogger logger)
        => TrackVoiceAccount(service, logger, TtsEngineKind.WelderiaMov.ToMixPanelEventProperty(), "logout", null);

    /// <summary>
    /// The event is not awaited, so callers return at once and never see whether the upload
    /// succeeded.
    /// </summary>
    private static void TrackVoiceAccount(
        IMixPanelService service, ILogger logger, string engineKind, string action, bool? success)
        => service.TrackEventAsync(
            MixPanelEvents.VoiceAccount,
            new Dictionary<string, object>
            {
                { VoiceEngineKindPropertyName, engineKind },
                { "action", action },
                { "success", success },
            }).FireAndForget(logger);
}
