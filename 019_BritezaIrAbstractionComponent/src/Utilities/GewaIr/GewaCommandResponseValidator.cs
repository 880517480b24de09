using System;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Utilities.GewaIr
{
    /// <summary>
    /// Waits for the two-byte confirmation after a Gewa command. A missing or wrong reply is only
    /// logged, never thrown, so callers carry on either way.
    /// </summary>
    internal class GewaCommandResponseValidator : ICommandResponseValidator
    {
        private const int WaitBeforeReadTime = 20;
        private const int MaxReadTries = 250;
        private const int ExpectedResponseByteCount = 2;

        private readonly ILogger _logger;

        public GewaCommandResponseValidator(ILogger logger)
        {
            _logger = logger;
        }

        public async Task ValidateCommandResponse(ISerialPortWrapper serialPortWrapper, CancellationToken ct = default(CancellationToken))
        {
            // Gewa Ir is a simple command + response protocol there is no asynchronous learning, as such
            // we simply wait for a known expected response.
            byte[] responseBytes = await serialPortWrapper.Read();
            int readCount = 0;

            // we wait for some period and read up to count times to check for data.
            while(responseBytes.Length < ExpectedResponseByteCount && readCount < MaxReadTries)
            {
                // Cancellation throws OperationCanceledException here or from the delay rather
                // than returning quietly.
                ct.ThrowIfCancellationRequested();
                readCount++;
                await Task.Delay(WaitBeforeReadTime, ct);
                responseBytes = await serialPortWrapper.Read();
            }

            // if there are still too few bytes return
            if(responseBytes.Length < ExpectedResponseByteCount)
            {
                _logger?.Warning($"{nameof(GewaCommandResponseValidator)}: No command confirmation response received.");
                return;
            }

            // otherwise compare the first two bytes to the expected response and return.
            uint rep = (((uint)responseBytes[0] << 8) + (uint)responseBytes[1]);
            if(rep == (uint)GewaCommunicationConstants.SendSignalSuccessCode)
            {
                return;
            }

            _logger?.Warning($"{nameof(GewaCommandResponseValidator)}: No command confirmation response received.");
        }
    }
}
