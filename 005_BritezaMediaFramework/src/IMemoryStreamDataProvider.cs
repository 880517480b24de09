/*
 * Frame source as the receiver sees it: poll for buffers, then signal that it is finished.
 */
namespace Briteza.MediaFramework
{
    public interface IMemoryStreamDataProvider
    {
        AudioStreamStatus TryGetFrameData(out byte[] data);
        void Finished();
    }
}
