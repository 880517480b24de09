/*
 * Sends a prepared signal to the Gewa device. The bytes are wrapped in a send-signal frame and
 * written to the port. The response validator is then awaited with the same port wrapper and the
 * caller's cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.GewaIr;

namespace Briteza.IrAbstractionComponent.Commands.GewaIr
{
    internal class GewaSendSignalCommand : ISendSignalCommand
    {
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ICommandResponseValidator _commandResponseValidator;

        #region Construction

        public GewaSendSignalCommand(ISerialPortWrapper serialPortWrapper, ICommandResponseValidator commandResponseValidator)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
            _commandResponseValidator = commandResponseValidator ?? throw new ArgumentNullException();
        }

        #endregion

        #region ISendSignalCommand

        public async Task Execute(byte[] preparedSignal, CancellationToken ct = default)
        {
            // Null or empty input fails fast with SignalFormatException before any frame is built
            // or any byte is written.
            if (preparedSignal == null || preparedSignal.Length == 0)
                throw new SignalFormatException("Cannot send null or zero-length signal.", null);

            var commandBytes = GewaCommandFrameCreator.CreateSendSignalCommandFrame(preparedSignal);

            await _serialPortWrapper.Write(commandBytes);
            // Validation starts only after the write has finished. The token reaches only the
            // validator, so the write itself cannot be cancelled through it.
            await _commandResponseValidator.ValidateCommandResponse(_serialPortWrapper, ct);
        }

        #endregion
    }
}
