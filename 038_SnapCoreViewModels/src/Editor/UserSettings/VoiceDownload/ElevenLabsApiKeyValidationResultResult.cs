/*
 * Outcome of checking an ElevenLabs API key; None is the zero default.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public enum ElevenLabsApiKeyValidationResultResult
{
    None,
    Authorized,
    Unauthorized,
    Offline
}
