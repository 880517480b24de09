/*
 * Audio playback request objects. Each reports a fixed AudioPlaybackRequestType that lets a
 * consumer tell them apart. HaltAll carries no data. Play carries a URI, an id and a completion
 * callback. Pause, Resume and Halt carry only the id of the item they target.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class HaltAllAudioPlaybackRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.HaltAll;
    }

    public class PlayAudioFromUriRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Play;
        public string RequestUri { get; set; }
        public string RequestId { get; set; }
        /// <summary>
        /// A settable property, so it may be left null when no completion notice is wanted.
        /// </summary>
        public IRubiconCallback PlaybackCompleteCallback { get; set; }
    }

    public class PauseAudioItemByIdRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Pause;
        public string RequestId { get; set; }
    }

    public class ResumeAudioItemByIdRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Resume;
        public string RequestId { get; set; }
    }

    public class HaltAudioItemByIdRequest : IAudioPlaybackRequest
    {
        public AudioPlaybackRequestType RequestType => AudioPlaybackRequestType.Halt;
        public string RequestId { get; set; }
    }
}
