/*
 * Sends a prepared HBG frame by starting a continuous send, waiting 200 ms, and then always
 * issuing the exit command. Null or empty frames are rejected before the port is used.
 */
using System.Threading;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Exceptions;

namespace Briteza.IrAbstractionComponent.Commands.HbgIr
{
    internal class HbgSendSignalCommand : ISendSignalCommand
    {
        private readonly ICommandFactory _commandFactory;

        public HbgSendSignalCommand(ICommandFactory commandFactory)
        {
            _commandFactory = commandFactory ?? throw new System.ArgumentNullException();
        }

        public async Task Execute(byte[] preparedSignal, CancellationToken ct = default)
        {
            if (preparedSignal == null || preparedSignal.Length == 0)
            {
                throw new SignalFormatException("Cannot send null or zero-length signal.");
            }

            // This call is outside the try, so if it throws, the finally never runs and no exit
            // command is sent.
            await _commandFactory.CreateStartSendContinuousCommand().Execute(preparedSignal);
            // Only this delay observes the token. Cancellation here still sends the exit command
            // before the exception propagates.
            try
            {
                await Task.Delay(200, ct);
            }
            finally
            {
                // Runs after the delay whether it completed or was cancelled, which ends the
                // continuous send.
                await _commandFactory.CreateExitOperationCommand().Execute();
            }
        }
    }
}
