namespace Briteza.Tts
{
    /// <summary>
    /// What ITtsAudioStreamDelegate.TryGetData reports. Ok may come with null data when nothing is
    /// ready yet; Ended means all audio was delivered; Stopped means the speech was halted. The
    /// engines' own names: Success is Ok; Completed and NoAudio (no audio left) are Ended;
    /// Interrupted and Complete (the stream forced to complete by a halt) are Stopped.
    /// </summary>
    public enum TtsAudioStreamStatus
    {
        Ok,
        Ended,
        Stopped,
        Success = Ok,
        Completed = Ended,
        NoAudio = Ended,
        Interrupted = Stopped,
        Complete = Stopped
    }
}
