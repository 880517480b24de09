/*
 * Connects to a device on a numbered serial port, using commands obtained from the factory. If the
 * port is not already open, it is opened at the baud rate fixed at construction. When a test is
 * requested, the read buffer is cleared and a connection test is run. If that test fails, the port
 * is closed only if this call opened it, and PortClosedOrUnavailableException is thrown.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Briteza.IrAbstractionComponent.Commands.CommonImpl
{
    internal class ConnectAtPortCommand : IConnectAtPortCommand
    {
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ICommandFactory _commandFactory;
        private readonly int _baudRate;

        #region Construction

        public ConnectAtPortCommand(
            ISerialPortWrapper serialPortWrapper,
            ICommandFactory commandFactory,
            int baudRate)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
            _commandFactory = commandFactory ?? throw new ArgumentNullException();
            _baudRate = baudRate;
        }

        #endregion

        #region ConnectAtPortCommand

        public async Task Execute(int portNumber, bool testConnection)
        {
            // Port numbers outside 1 to 256 are rejected before any port access; for example, 0 or
            // 257 throws here and the port is left as it was.
            if (portNumber < 1 || portNumber > 256)
                throw new ArgumentOutOfRangeException();

            // Records whether this call opened the port, so a failed test closes only a port
            // opened here and leaves a port that was already open untouched.
            var openedPort = false;

            if (!await _serialPortWrapper.GetIsPortOpen())
            {
                await _commandFactory.CreateOpenPortCommand().Execute(portNumber, _baudRate);
                openedPort = true;
            }

            // Without a test, an already open port is accepted as is, even if it was opened at a
            // different baud rate or on a different port number.
            if (!testConnection)
                return;

            // Stale input is cleared before the test so that the test reads only the reply to its
            // own request.
            await _commandFactory.CreateClearReadBufferCommand().Execute();

            var connectionIsValid = await _commandFactory.CreateTestConnectionCommand().Execute();
            if (connectionIsValid)
                return;

            // The port is closed before throwing, so a failed connection attempt leaves no port
            // open that this call opened.
            if (openedPort)
            {
                await _commandFactory.CreateClosePortCommand().Execute();
            }

            throw new PortClosedOrUnavailableException(portNumber, $"Unable to connect on port {portNumber}.", null);
        }

        #endregion
    }
}
