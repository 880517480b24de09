/*
 * Activates the HBG chip, then writes the already framed signal to the port. It reads no reply.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Briteza.IrAbstractionComponent.Commands.HbgIr
{
    internal class HbgStartSendContinuousCommand : IStartSendContinuousCommand
    {
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ICommandFactory _commandFactory;

        public HbgStartSendContinuousCommand(ISerialPortWrapper serialPortWrapper, ICommandFactory commandFactory)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
            _commandFactory = commandFactory ?? throw new ArgumentNullException();
        }

        public async Task Execute(byte[] preparedSignal)
        {
            await _commandFactory.CreateActivateChipCommand().Execute();
            // Written as is; framing must already be done by HbgPrepareSignalForSendingCommand.
            await _serialPortWrapper.Write(preparedSignal);
        }
    }
}
