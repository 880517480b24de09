namespace Briteza.Tts
{
    /// <summary>
    /// The data source an ITtsAudioStreamer pulls from. The streamer polls TryGetData until the
    /// status is not Ok, then calls StreamComplete once.
    /// </summary>
    public interface ITtsAudioStreamDelegate
    {
        /// <summary>
        /// Playback volume 0 .. 1; null plays at full volume.
        /// </summary>
        float? Volume { get; }

        TtsAudioStreamStatus TryGetData(out byte[] data);

        void StreamComplete();
    }
}
