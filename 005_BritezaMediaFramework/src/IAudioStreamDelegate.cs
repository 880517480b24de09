/*
 * Pull source for a streamer: it yields byte buffers and is then told the stream is complete.
 */
namespace Briteza.MediaFramework
{
    public interface IAudioStreamDelegate
    {
        AudioStreamStatus TryGetData(out byte[] data);
        void StreamComplete();
    }
}
