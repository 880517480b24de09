/*
 * Sends a prepared BritezaMicro signal inside a command-1 frame and then requires two successive
 * responses to pass validation. Empty or null input is rejected before anything is written. The
 * token is checked before the write and before each validation, and it is also passed to the
 * validator; the write itself does not receive it.
 */
using System.Threading;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr;

namespace Briteza.IrAbstractionComponent.Commands.BritezaMicroIr
{
    internal class BritezaMicroSendSignalCommand : ISendSignalCommand
    {
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ICommandResponseValidator _commandResponseValidator;

        public BritezaMicroSendSignalCommand(
            ISerialPortWrapper serialPortWrapper,
            ICommandResponseValidator commandResponseValidator)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new System.ArgumentNullException();
            _commandResponseValidator = commandResponseValidator ?? throw new System.ArgumentNullException();
        }

        public async Task Execute(byte[] preparedSignal, CancellationToken ct = default)
        {
            if (preparedSignal == null || preparedSignal.Length == 0)
            {
                throw new SignalFormatException("Cannot send null or zero-length signal.");
            }

            // The prepared bytes go into the frame as a payload, so callers pass the bare signal
            // rather than a full frame.
            byte[] command = BritezaMicroCommandFrameCreator.CreateCommandFrame(1, preparedSignal);
            ct.ThrowIfCancellationRequested();
            await _serialPortWrapper.Write(command);
            ct.ThrowIfCancellationRequested();
            // The first of two validations; the command succeeds only if both pass, and a failure
            // in either propagates to the caller.
            await _commandResponseValidator.ValidateCommandResponse(_serialPortWrapper, ct);
            ct.ThrowIfCancellationRequested();
            await _commandResponseValidator.ValidateCommandResponse(_serialPortWrapper, ct);
        }
    }
}
