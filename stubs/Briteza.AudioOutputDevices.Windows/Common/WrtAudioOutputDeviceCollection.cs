// Stand-in for the Windows audio output device collection: it enumerates no device and reports no change.
namespace Briteza.AudioOutputDevices.Windows.Common
{
    public class WrtAudioOutputDeviceCollection : EmptyAudioOutputDeviceCollection
    {
    }
}
