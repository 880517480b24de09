/*
 * Finds and holds a serial connection to one of several IR chip types. ConnectAtPort builds a
 * chip-specific command factory and runs its connect command; only if that succeeds does it record
 * the chip type and port. Setting that record also caches a matching factory, which Disconnect
 * uses to close the port. TryConnectAndHandshake scans ports and chip types until one connects.
 * IsConnectionValid reconnects to the recorded port and closes it again as a probe.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Commands;
using Briteza.IrAbstractionComponent.Commands.GewaIr;
using Briteza.IrAbstractionComponent.Commands.HbgIr;
using Briteza.IrAbstractionComponent.Commands.BritezaMicroIr;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.Routing;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Briteza.IrAbstractionComponent.Connection
{
    public class ConnectionHandler : IConnectionHandler
    {
        internal const int MinComPort = 1;
        internal const int MaxComPort = 256;

        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ILogger _logger;
        private ConnectionInfo _connectionInfo;
        private ICommandFactory _cachedCommandFactory;  // minor optimization to cache instead of recalculating from ConnectionInfo
                                                        // every time Disconnect is called

        public ConnectionHandler(ISerialPortWrapper serialPortWrapper, ILogger logger)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
            _logger = logger;
        }

        /// <summary>
        /// Assigning through the property rather than the field also builds the cached factory; an
        /// Unknown chip type throws here.
        /// </summary>
        internal ConnectionHandler(ConnectionInfo connectionInfo, ISerialPortWrapper serialPortWrapper, ILogger logger)
            : this(serialPortWrapper, logger)
        {
            ConnectionInfo = connectionInfo;
        }

        public ConnectionInfo ConnectionInfo
        {
            get => _connectionInfo;
            private set
            {
                _connectionInfo = value;
                // Keeps the cached factory in step with the record: null clears both, and any
                // other value builds a fresh factory for its chip type.
                _cachedCommandFactory = value == null ? null : FactoryCommandFactory(value.ChipType, _serialPortWrapper, _logger);
            }
        }

        public async Task ConnectAtPort(ChipType chipType, int portNumber, bool testConnection)
        {
            // Uses a new factory, not the cached one. If Execute throws, the next line is skipped
            // and any previous ConnectionInfo stays as it was.
            await FactoryCommandFactory(chipType, _serialPortWrapper, _logger).CreateConnectAtPortCommand()
                .Execute(portNumber, testConnection);
            ConnectionInfo = new ConnectionInfo(chipType, portNumber);
        }

        public async Task<ConnectionInfo> TryConnectAndHandshake(int minPort, int maxPort)
        {
            // Both bounds are inclusive, and for each port every chip type is tried in enum order,
            // skipping Unknown. With ports 1 to 2 and three real chip types, that is up to six
            // attempts. If minPort exceeds maxPort, the method returns null at once.
            for (var portNum = minPort; portNum <= maxPort; portNum++)
            {
                foreach (ChipType chipType in Enum.GetValues(typeof(ChipType)))
                {
                    if (chipType == ChipType.Unknown)
                    {
                        continue;
                    }

                    try
                    {
                        await ConnectAtPort(chipType, portNum, true);
                        // ConnectAtPort has just set ConnectionInfo, so this returns the first
                        // pair that connected.
                        return ConnectionInfo;
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }

            return null;
        }

        public async Task<bool> IsConnectionValid()
        {
            if (ConnectionInfo == null)
            {
                return false;
            }

            try
            {
                // if the connection has gone bad, then ConnectAtPort should fail
                await ConnectAtPort(ConnectionInfo.ChipType, ConnectionInfo.PortNumber, true);

                // Closes the port but keeps ConnectionInfo, so a valid check leaves the record in
                // place with the port closed.
                await Disconnect(false);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task Disconnect(bool clearConnectionInfo)
        {
            if (ConnectionInfo != null)
            {
                // Relies on the cached factory, which matches the recorded chip type whenever
                // ConnectionInfo is non-null.
                await _cachedCommandFactory.CreateClosePortCommand().Execute();

                if (clearConnectionInfo)
                {
                    ConnectionInfo = null;
                }
            }
        }

        /// <summary>
        /// The Hbg factory is the only one built without the logger.
        /// </summary>
        private static ICommandFactory FactoryCommandFactory(
            ChipType chipType, ISerialPortWrapper serialPortWrapper, ILogger logger)
        {
            switch (chipType)
            {
                case ChipType.Gewa:
                    return new GewaCommandFactory(serialPortWrapper, logger);
                case ChipType.Hbg:
                    return new HbgCommandFactory(serialPortWrapper);
                case ChipType.BritezaMicro:
                    return new BritezaMicroCommandFactory(serialPortWrapper, logger);
                case ChipType.Unknown:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
