/*
 * Puts a BritezaMicro device into learning mode by writing a command-2 frame. Exactly one response
 * is then checked with the shared validator. A validation failure propagates, so a caller that
 * gets no exception knows the device acknowledged. The learned data is not read here.
 */
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr;

namespace Briteza.IrAbstractionComponent.Commands.BritezaMicroIr
{
    internal class BritezaMicroStartSignalLearningCommand : IStartSignalLearningCommand
    {
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ICommandResponseValidator _commandResponseValidator;

        public BritezaMicroStartSignalLearningCommand(
            ISerialPortWrapper serialPortWrapper,
            ICommandResponseValidator commandResponseValidator)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new System.ArgumentNullException();
            _commandResponseValidator = commandResponseValidator ?? throw new System.ArgumentNullException();
        }

        public async Task Execute()
        {
            byte[] startLearning = BritezaMicroCommandFrameCreator.CreateCommandFrame(2);
            await _serialPortWrapper.Write(startLearning);
            await _commandResponseValidator.ValidateCommandResponse(_serialPortWrapper);
        }
    }
}
