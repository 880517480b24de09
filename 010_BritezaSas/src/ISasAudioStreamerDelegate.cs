namespace Briteza.Sas
{
    public interface ISasAudioStreamerDelegate
    {
        /// <summary>
        /// Given the order described below, IsStreaming is true only between StartStreaming and
        /// StopStreaming.
        /// </summary>
        bool IsStreaming { get; }

        // StartStreaming is called before any call to ReadPCM[16/8], and before
        // IsStreaming is set true.
        void StartStreaming(string playbackDeviceId, float volume);

        // StopStreamomg is called after all ReadPCM[16/8] calls are finished,
        // and after IsStreaming is set false. If reset is set to true, this indicates
        // that the playback ended abruptly (e.g. player.Stop() was called) and that the
        // audio pipeline may need to be reset to handle a fresh start / end of new/current streams.
        void StopStreaming(bool reset);
    }
}
