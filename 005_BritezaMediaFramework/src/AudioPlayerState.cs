namespace Briteza.MediaFramework
{
    /// <summary>
    /// Player lifecycle states, with Stopped as the zero default value.
    /// </summary>
    public enum AudioPlayerState
    {
        Stopped = 0,
        Playing,
        Paused,
        Buffering,
        Halted,
    }
}
