/*
 * Waits for a BritezaMicro reply to a sent command and logs a warning unless the reply is an ACK.
 * It polls the serial port until a read returns at least four bytes, unswaps the words and reads
 * the second word as the response code. It returns normally in every outcome, including timeout
 * and NACK, so failures show up only in the log.
 */
namespace Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr {
    using System.Threading;
    using System.Threading.Tasks;
    using Logging;
    using SerialPortWrapper;

    internal class BritezaMicroCommandResponseValidator : ICommandResponseValidator {
        private const int WaitBeforeReadTime = 20; // ms
        private const int MaxReadTries = 250;
        private const int ExpectedResponseByteCount = 4;
        private const ushort AckResponseCode = 6;
        private const ushort NackResponseCode = 7;

        private readonly ILogger _logger;

        public BritezaMicroCommandResponseValidator(ILogger logger) {
            _logger = logger;
        }

        public async Task ValidateCommandResponse(ISerialPortWrapper serialPortWrapper, CancellationToken ct = default) {
            var responseData = await serialPortWrapper.Read();

            var readCount = 0;
            // Each Read result replaces the previous one rather than being appended to it. With
            // 250 tries of 20 ms, the delays alone add up to five seconds before it gives up.
            // Cancellation throws OperationCanceledException.
            while (responseData.Length < ExpectedResponseByteCount && readCount < MaxReadTries) {
                ct.ThrowIfCancellationRequested();

                readCount++;
                await Task.Delay(WaitBeforeReadTime, ct);

                responseData = await serialPortWrapper.Read();
            }

            var sentBytes = BritezaMicroCommandFrameCreator.SwapByteOrder(responseData);

            if (sentBytes.Length < ExpectedResponseByteCount) {
                _logger?.Warning("BritezaMicroCommandResponseValidator: No command confirmation response received.");
                return;
            }

            // After the swap, raw reply bytes r0 r1 r2 r3 become r1 r0 r3 r2, so the code is r3 *
            // 256 + r2. An ACK therefore arrives as 06 00 in raw bytes 2 and 3. Bytes after the
            // fourth are ignored.
            var responseCode = (ushort)((sentBytes[2] << 8) + sentBytes[3]);
            if (responseCode == NackResponseCode) {
                _logger?.Warning("BritezaMicroCommandResponseValidator: NACK response received.");
                return;
            }

            if (responseCode == AckResponseCode) {
                return;
            }

            _logger?.Warning("BritezaMicroCommandResponseValidator: No command confirmation response received.");
        }
    }
}
