namespace Briteza.MediaFramework
{
    /// <summary>
    /// Player lifecycle states, with Stopped as the zero default value. A player reports
    /// buffering as Playing, and one whose output is gone (Halted) as Stopped.
    /// </summary>
    public enum AudioPlayerState
    {
        Stopped = 0,
        Playing,
        Paused,
        Buffering = Playing,
        Halted = Stopped,
    }
}
