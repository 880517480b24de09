namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// The platform's audio playback, driven by requests: play a URI, pause, resume or halt one
    /// item by its RequestId, or halt all.
    /// </summary>
    public interface IAudioPlaybackService
    {
        void ProcessAudioPlaybackRequest(IAudioPlaybackRequest request);
    }
}
