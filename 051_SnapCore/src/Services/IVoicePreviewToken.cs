using System;
using Snap.Core.Tts;

namespace Snap.Core.Services
{
    /// <summary>
    /// Represents the preview states a particular voice can assume.
    /// </summary>
    public enum VoicePreviewState
    {
        /// <summary>
        /// The voice is not available locally, the voice must be downloaded.
        /// </summary>
        AvailableForDownload,

        /// <summary>
        /// The voice is currently downloading.
        /// </summary>
        Downloading,

        /// <summary>
        /// The voice is ready to play.
        /// </summary>
        ReadyToPlay,

        /// <summary>
        /// The voice is currently playing.
        /// </summary>
        Playing
    }

    /// <summary>
    /// Callback signature for the IVoicePreviewToken.StateChanged event.
    /// </summary>
    /// <param name="sender">the preview token that generated the event.</param>
    /// <param name="newState">the new state of the preview.</param>
    public delegate void PreviewStateChangedHandler(IVoicePreviewToken sender, VoicePreviewState newState);

    /// <summary>
    /// Callback signature for the IVoicePreviewToken.DonePlaying event.
    /// </summary>
    /// <param name="sender">the preview token that generated the event.</param>
    /// <param name="wasStopped">true if preview was stopped, false if it ended and played entirely</param>
    public delegate void PreviewDonePlayingHandler(IVoicePreviewToken sender, bool wasStopped);


    /// <summary>
    /// Represents a request to preview a voice.  Tokens remain valid until they are disposed.
    /// It is okay to submit multiple requests for the same voice; each request to
    /// preview a voice will create a new token.  In this way, you can queue a preview of the same voice multiple times.
    /// Or, you could queue previews of say two voices so they play one-at-a-time.
    /// </summary>
    public interface IVoicePreviewToken : IDisposable
    {
        /// <summary>
        /// Returns the state of the preview
        /// </summary>
        VoicePreviewState State { get; }

        /// <summary>
        /// Raised when a voice is previewed and something's changed (e.g., download, play, done playing)
        /// </summary>
        event PreviewStateChangedHandler StateChanged;

        /// <summary>
        /// Raised when a voice you previewed is done playing.
        /// </summary>
        event PreviewDonePlayingHandler DonePlaying;

        /// <summary>
        /// If pending, cancels preview.  If voice is playing, stops playback immediately.  The DonePlaying event
        /// will be raised indicating that playback was stopped rather than completed.
        /// </summary>
        void Stop();
    }
}
