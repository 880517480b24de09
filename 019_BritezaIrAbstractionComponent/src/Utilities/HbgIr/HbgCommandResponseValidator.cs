/*
 * Waits for an HBG reply to a sent command and logs a warning unless byte 1 of the reply is the
 * ACK code 135. It waits 20 ms, then polls up to 40 more times until a read returns at least five
 * bytes. It returns normally in every case, including timeout and the 199 send-failed reply.
 */
namespace Briteza.IrAbstractionComponent.Utilities.HbgIr {
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Logging;
    using SerialPortWrapper;

    internal class HbgCommandResponseValidator : ICommandResponseValidator {
        private const int WaitBeforeReadTime = 20; // ms
        private const int MaxReadTries = 40;
        private const byte AckResponseCode = 135;
        private const byte SignalSendFailedResponseCode = 199;

        private readonly ILogger _logger;

        public HbgCommandResponseValidator(ILogger logger) {
            _logger = logger;
        }

        public async Task ValidateCommandResponse(ISerialPortWrapper serialPortWrapper, CancellationToken ct = default) {
            await Task.Delay(WaitBeforeReadTime, ct);
            var responseData = await serialPortWrapper.Read();
            
            var readCount = 0;
            // Each read replaces the last result. The delays total about 820 ms before it gives
            // up, and cancellation throws OperationCanceledException.
            while (responseData.Length < 5 && readCount < MaxReadTries) {
                ct.ThrowIfCancellationRequested();

                readCount++;
                await Task.Delay(WaitBeforeReadTime, ct);

                responseData = await serialPortWrapper.Read();
            }

            if (responseData.Length < 5) {
                _logger?.Warning("HbgCommandResponseValidator: No command confirmation response received.");
                return;
            }

            // Byte 1 is the command position in the HBG frame layout, and in a reply it carries
            // the response code.
            if (responseData[1] == SignalSendFailedResponseCode) {
                _logger?.Warning("HbgCommandResponseValidator: SignalSendFailed response received.");
                return;
            }

            if (responseData[1] == AckResponseCode) {
                return;
            }

            _logger?.Warning("HbgCommandResponseValidator: No command confirmation response received.");
        }
    }
}
