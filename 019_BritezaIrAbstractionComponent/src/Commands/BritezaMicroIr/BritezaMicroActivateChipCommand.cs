/*
 * Sends the activate-transceiver command to a BritezaMicro chip. It frames the command, writes it
 * to the serial port, waits a fixed time and then lets the shared response validator read the port
 * and check the chip's reply.
 */
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr;

namespace Briteza.IrAbstractionComponent.Commands.BritezaMicroIr
{
    internal class BritezaMicroActivateChipCommand : IActivateChipCommand
    {
        private const int AfterActivationWaitTime = 50;

        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ICommandResponseValidator _commandResponseValidator;

        public BritezaMicroActivateChipCommand(ISerialPortWrapper serialPortWrapper, ICommandResponseValidator commandResponseValidator)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new System.ArgumentNullException();
            _commandResponseValidator = commandResponseValidator ?? throw new System.ArgumentNullException();
        }

        public async Task Execute()
        {
            var buffer = BritezaMicroCommandFrameCreator.CreateCommandFrame((ushort)BritezaMicroIrCommandType.ActivateTransceiver);
            await _serialPortWrapper.Write(buffer);
            // The validator reads the port only after this 50 ms pause. Removing the pause would
            // make it read before the chip has had that time to answer.
            await Task.Delay(AfterActivationWaitTime);
            await _commandResponseValidator.ValidateCommandResponse(_serialPortWrapper);
        }
    }
}
