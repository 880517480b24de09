namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// A request to the platform's audio playback, told apart by its RequestType.
    /// </summary>
    public interface IAudioPlaybackRequest
    {
        AudioPlaybackRequestType RequestType { get; }
    }
}
