/*
 * Writes a BritezaMicro command-4 frame and checks one response with the shared validator. Any
 * validation failure propagates to the caller. No retry or delay surrounds the exchange, so a
 * missed acknowledgement fails the call at once.
 */
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr;

namespace Briteza.IrAbstractionComponent.Commands.BritezaMicroIr
{
    internal class BritezaMicroUpdateFirmwareCommand : IUpdateFirmwareCommand
    {
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ICommandResponseValidator _commandResponseValidator;

        public BritezaMicroUpdateFirmwareCommand(
            ISerialPortWrapper serialPortWrapper,
            ICommandResponseValidator commandResponseValidator)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new System.ArgumentNullException();
            _commandResponseValidator = commandResponseValidator ?? throw new System.ArgumentNullException();
        }

        public async Task Execute()
        {
            byte[] updateFirmware = BritezaMicroCommandFrameCreator.CreateCommandFrame(4);
            await _serialPortWrapper.Write(updateFirmware);
            await _commandResponseValidator.ValidateCommandResponse(_serialPortWrapper);
        }
    }
}
