namespace Briteza.Sas
{
    public enum PlaybackTrigger
    {
        PlaybackBegan,
        PlaybackEnded,
        PlaybackAborted,

        // The following events are specific to repeating tokens:
        //  - PlaybackWillRepeat
        //  - PlaybackEnded (from the previous item, if the token is not played for the first time)
        //  - PlaybackBegan (next item after repeating)
        //  - PlaybackDidRepeat
        PlaybackWillRepeat,
        PlaybackDidRepeat
    }

    /// <summary>
    /// tag is the Tag of the PlaybackContext that produced the event. It is optional, so it may be
    /// null.
    /// </summary>
    public delegate void PlaybackDelegate(PlaybackTrigger trigger, object tag);
}
