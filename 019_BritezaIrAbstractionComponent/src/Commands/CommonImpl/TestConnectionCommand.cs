/*
 * Reports whether a device answers on the serial port. A closed port returns false without sending
 * anything. Otherwise a firmware version command is requested from the factory, and any non-empty
 * version string counts as a working connection.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Briteza.IrAbstractionComponent.Commands.CommonImpl
{
    internal class TestConnectionCommand : ITestConnectionCommand
    {
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ICommandFactory _commandFactory;

        #region Construction

        public TestConnectionCommand(ISerialPortWrapper serialPortWrapper, ICommandFactory commandFactory)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
            _commandFactory = commandFactory ?? throw new ArgumentNullException();
        }

        #endregion

        #region ITestConnectionCommand

        public async Task<bool> Execute()
        {
            if (!await _serialPortWrapper.GetIsPortOpen())
                return false;

            var firmwareVersion = string.Empty;

            // Any exception from the firmware query is swallowed and leaves the version empty, so
            // a timeout or bad reply gives false instead of propagating.
            try
            {
                firmwareVersion = await _commandFactory.CreateGetFirmwareVersionCommand().Execute();
            }
            catch
            {
                // ignored
            }

            // Both null and the empty initial value count as failure here.
            return !string.IsNullOrEmpty(firmwareVersion);
        }

        #endregion
    }
}
