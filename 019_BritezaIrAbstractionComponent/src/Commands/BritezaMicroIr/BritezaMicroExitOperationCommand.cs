/*
 * Sends the BritezaMicro exit frame (command 9) after a 200 ms pause and retries until one
 * response passes the validator. Each attempt writes, waits 200 ms, then validates, for at most
 * five attempts. Validation errors never escape; exhausting the attempts only logs a warning.
 * Exceptions from the write itself are outside the try and do propagate.
 */
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr;

namespace Briteza.IrAbstractionComponent.Commands.BritezaMicroIr
{
    internal class BritezaMicroExitOperationCommand : IExitOperationCommand
    {
        /// <summary>
        /// Milliseconds to wait once, before the first write.
        /// </summary>
        private const int WaitBeforeExitSignalSendingMs = 200;
        /// <summary>
        /// Milliseconds between each write and its validation, giving the device time to answer.
        /// </summary>
        private const int WaitAfterExitSignalSendingMs = 200;
        /// <summary>
        /// Upper bound on write-and-validate rounds. With both delays, a full failure takes at
        /// least 200 + 5 × 200 = 1200 ms.
        /// </summary>
        private const int MaxExitAttempts = 5;

        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ICommandResponseValidator _commandResponseValidator;
        private readonly ILogger _logger;

        public BritezaMicroExitOperationCommand(
            ISerialPortWrapper serialPortWrapper,
            ICommandResponseValidator commandResponseValidator,
            ILogger logger)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new System.ArgumentNullException();
            _commandResponseValidator = commandResponseValidator ?? throw new System.ArgumentNullException();
            _logger = logger;
        }

        public async Task Execute()
        {
            // Built once and resent unchanged on every attempt.
            byte[] exitCommand = BritezaMicroCommandFrameCreator.CreateCommandFrame(9);

            await Task.Delay(WaitBeforeExitSignalSendingMs);

            for (int exitAttemptCount = 1; exitAttemptCount <= MaxExitAttempts; exitAttemptCount++)
            {
                await _serialPortWrapper.Write(exitCommand);
                await Task.Delay(WaitAfterExitSignalSendingMs);
                try
                {
                    await _commandResponseValidator.ValidateCommandResponse(_serialPortWrapper);
                }
                catch  // eat any command validation error
                {
                    // A failed validation moves on to the next attempt, which writes the frame
                    // again.
                    continue;
                }

                return;  // success
            }

            // The logger may be null, since the constructor accepts it unchecked, so the warning
            // is skipped in that case.
            _logger?.Warning("No ACK received when calling BritezaMicroExitOperationCommand.");  // no success after loop exit
        }
    }
}
