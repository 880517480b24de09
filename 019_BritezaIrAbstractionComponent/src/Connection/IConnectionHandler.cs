/*
 * Public connection contract: connect to a chip at a port, scan a port range for a device that
 * handshakes, check that the connection is valid, and disconnect, optionally clearing the stored
 * ConnectionInfo.
 */
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Routing;

namespace Briteza.IrAbstractionComponent.Connection
{
    public interface IConnectionHandler
    {
        ConnectionInfo ConnectionInfo { get; }

        Task ConnectAtPort(ChipType chipType, int portNumber, bool testConnection);

        Task<ConnectionInfo> TryConnectAndHandshake(int minComPort, int maxComPort);

        Task<bool> IsConnectionValid();

        Task Disconnect(bool clearConnectionInfo = false);
    }
}
