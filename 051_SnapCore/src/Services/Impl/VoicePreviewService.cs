/*
 * Plays voice previews one at a time. Each public overload wraps the voice in a new
 * VoicePreviewToken and passes it to the private start routine. That routine stops and disposes
 * the current preview, stores the new token, attaches the caller's handlers and starts playback.
 * The returned token gives the caller state and events, but ending a preview goes only through
 * StopSpeaking.
 */
using Briteza.Tts;

namespace Snap.Core.Services.Impl
{
    public class VoicePreviewService : IVoicePreviewService
    {
        public IVoicePreviewToken StartPlayingPreview(
            DownloadableTtsVoiceInfo voiceInfo,
            PreviewStateChangedHandler onStateChanged = null,
            PreviewDonePlayingHandler onDonePlaying = null)
        {
            return StartPlayingPreview(new VoicePreviewToken(voiceInfo), onStateChanged, onDonePlaying);
        }

        public IVoicePreviewToken StartPlayingPreview(TtsVoiceInfo voiceInfo, float? rate = null, float? volume = null, PreviewStateChangedHandler onStateChanged = null, PreviewDonePlayingHandler onDonePlaying = null)
        {
            return StartPlayingPreview(new VoicePreviewToken(voiceInfo, rate, volume), onStateChanged, onDonePlaying);
        }

        public void StopSpeaking()
        {
            // The null check makes repeated calls, or calls made before any preview started, do
            // nothing.
            if (_currentPreviewToken != null)
            {
                _currentPreviewToken.Stop();
                _currentPreviewToken.Dispose();
                _currentPreviewToken = null;
            }
        }

        // we manage one preview at a time, so we don't provide a Stop given a token returned from the Start
        // Stopping is done via StopSpeaking

        private IVoicePreviewToken _currentPreviewToken;

        private IVoicePreviewToken StartPlayingPreview(VoicePreviewToken previewToken, PreviewStateChangedHandler onStateChanged, PreviewDonePlayingHandler onDonePlaying)
        {
            // The old preview is stopped and disposed before the field is overwritten, so two
            // previews never play at once.
            StopSpeaking();
            _currentPreviewToken = previewToken;
            if (onStateChanged != null)
                previewToken.StateChanged += onStateChanged;
            if (onDonePlaying != null)
                previewToken.DonePlaying += onDonePlaying;
            // Handlers are attached before playback starts, so the caller also receives the state
            // changes raised while playback starts.
            previewToken.PlayPreview();

            return previewToken;
        }
    }
}
