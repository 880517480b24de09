/*
 * Starts voice previews for downloadable or TtsVoiceInfo voices, returning a token, with optional
 * state-changed and done-playing callbacks; the TtsVoiceInfo overload also takes optional rate and
 * volume.
 */
using Snap.Core.Services.Impl;
using Briteza.Tts;

namespace Snap.Core.Services
{
     public interface IVoicePreviewService
    {
         IVoicePreviewToken StartPlayingPreview(DownloadableTtsVoiceInfo voiceInfo, PreviewStateChangedHandler onStateChanged = null, PreviewDonePlayingHandler onDonePlaying = null);
         IVoicePreviewToken StartPlayingPreview(TtsVoiceInfo voiceInfo, float? rate = null, float? volume = null, PreviewStateChangedHandler onStateChanged = null, PreviewDonePlayingHandler onDonePlaying = null);
         void StopSpeaking();
    }
}
