namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// The platform's microphone recording. StartAudioRecording tells whether recording began;
    /// EndAudioRecording stops it and gives the recorded audio file's bytes.
    /// </summary>
    public interface IAudioRecordingService
    {
        bool StartAudioRecording();
        byte[] EndAudioRecording();
    }
}
