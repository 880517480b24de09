/*
 * Kinds of network link; zero, the default value, is NotConnected.
 */
namespace Briteza.Device.Network
{
    public enum ConnectionType
    {
        NotConnected = 0,
        Other = 1,
        Mobile = 2,
        Wifi = 3,
        Ethernet = 4
    }
}
