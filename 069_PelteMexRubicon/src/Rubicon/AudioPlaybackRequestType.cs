/*
 * The kinds of request IAudioPlaybackRequest.RequestType tells apart.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public enum AudioPlaybackRequestType
    {
        Play,
        Pause,
        Resume,
        Halt,
        HaltAll
    }
}
