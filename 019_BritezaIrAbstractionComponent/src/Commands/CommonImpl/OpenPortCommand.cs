/*
 * Opens the serial port by passing the port number and baud rate straight to the wrapper, with no
 * range check and no open-state check; ConnectAtPortCommand does both before calling it.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Briteza.IrAbstractionComponent.Commands.CommonImpl
{
    internal class OpenPortCommand : IOpenPortCommand
    {
        private readonly ISerialPortWrapper _serialPortWrapper;

        #region Construction

        public OpenPortCommand(ISerialPortWrapper serialPortWrapper)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
        }

        #endregion

        #region IOpenPortCommand

        public async Task Execute(int portNumber, int baudRate)
        {
            await _serialPortWrapper.OpenPort(portNumber, baudRate);
        }

        #endregion
    }
}
