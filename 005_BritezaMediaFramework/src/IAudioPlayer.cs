/*
 * Output that plays a file or a byte buffer; pause, resume and stop return success flags.
 */
namespace Briteza.MediaFramework
{
    public interface IAudioPlayer : IAudioOutput
    {
        AudioPlayerState State { get; }

        bool PlayAudio(string filename);
        bool PlayAudio(byte[] data);
        bool Pause();
        bool Resume();
        bool Stop();
    }
}
