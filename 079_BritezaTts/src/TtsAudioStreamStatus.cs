namespace Briteza.Tts
{
    /// <summary>
    /// What ITtsAudioStreamDelegate.TryGetData reports. Ok may come with null data when nothing is
    /// ready yet; Ended means all audio was delivered; Stopped means the speech was halted.
    /// </summary>
    public enum TtsAudioStreamStatus
    {
        Ok,
        Ended,
        Stopped
    }
}
