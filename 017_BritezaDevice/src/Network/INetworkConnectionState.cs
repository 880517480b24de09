/*
 * Read-only network snapshot: link type, reach level and float signal strength.
 */
namespace Briteza.Device.Network
{
    public interface INetworkConnectionState
    {
        ConnectionType ConnectionType { get; }
        ConnectivityLevel ConnectivityLevel { get; }
        float SignalStrength { get; }
    }
}
