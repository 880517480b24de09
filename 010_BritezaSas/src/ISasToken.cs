/*
 * Common settings on every playable token: the target device and an optional volume.
 */
namespace Briteza.Sas
{
    public interface ISasToken
    {
        string PlaybackDeviceId { get; set; }
        float? Volume { get; set; }
    }
}
