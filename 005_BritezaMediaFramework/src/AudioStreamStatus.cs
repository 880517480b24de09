/*
 * Result of one pull from an audio source: more data, finished or aborted.
 */
namespace Briteza.MediaFramework
{
    public enum AudioStreamStatus
    {
        Data = 0,
        Finished,
        Aborted
    }
}
