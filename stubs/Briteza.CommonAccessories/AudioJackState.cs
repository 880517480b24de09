// Stand-in for the accessory hardware library: whether something is plugged into the device's audio jack.
namespace Briteza.CommonAccessories
{
    public enum AudioJackState
    {
        Out,
        In,
        Unknown,
        Connected,
        Disconnected,
        NotConnected,
        PluggedInOff,
    }
}
