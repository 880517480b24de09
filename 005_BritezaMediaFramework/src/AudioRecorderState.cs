/*
 * Recorder lifecycle states: Stopped, then Capturing, then Stopping.
 */
namespace Briteza.MediaFramework
{
    public enum AudioRecorderState
    {
        Stopped = 0,
        Capturing,
        Stopping
    }
}
