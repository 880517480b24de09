/*
 * Closes the serial port through the wrapper, but first asks whether it is open, so calling this
 * on a port that is already closed does nothing.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Briteza.IrAbstractionComponent.Commands.CommonImpl
{
    internal class ClosePortCommand : IClosePortCommand
    {
        private readonly ISerialPortWrapper _serialPortWrapper;

        #region Construction

        public ClosePortCommand(ISerialPortWrapper serialPortWrapper)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
        }

        #endregion

        #region IClosePortCommand

        public async Task Execute()
        {
            // Checking first makes repeated calls harmless: a second call returns here and never
            // reaches ClosePort.
            if (!await _serialPortWrapper.GetIsPortOpen())
                return;

            await _serialPortWrapper.ClosePort();
        }

        #endregion
    }
}
