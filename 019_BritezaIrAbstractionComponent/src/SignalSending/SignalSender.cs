/*
 * Sends IR signals once, a bounded number of times, or as a macro list. Each send first clears the
 * read buffer and prepares the signal string into bytes through the command factory. A macro calls
 * SendSignal for each item, with a fixed 800 ms pause after every item, the last included.
 * Disposal only sends the exit command, fire-and-forget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Commands;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.SignalSending
{
    internal class SignalSender : ISignalSender
    {
        internal const int MaximumRepeatCount = 100;

        internal const int MacroInterSignalDelayMs = 800;

        private readonly ICommandFactory _commandFactory;
        private readonly ILogger _logger;

        public SignalSender(ICommandFactory commandFactory, ILogger logger)
        {
            _commandFactory = commandFactory ?? throw new ArgumentNullException();
            _logger = logger;
        }

        public Task SendSignal(string signal, CancellationToken ct)
        {
            return SendSignalRepeated(signal, 1, ct);
        }

        public async Task SendSignalRepeated(string signal, int repeatCount, CancellationToken ct)
        {
            if(string.IsNullOrWhiteSpace(signal))
            {
                throw new SignalFormatException("Cannot send null or empty signal.");
            }

            // Values are clamped into 1..100: for example, 250 becomes 100, and 0 or a negative
            // value becomes 1.
            if(repeatCount > MaximumRepeatCount)
            {
                repeatCount = MaximumRepeatCount;
            }

            if(repeatCount < 1)
            {
                repeatCount = 1;
            }

            await _commandFactory.CreateClearReadBufferCommand().Execute();

            // Prepared once, so every repeat sends the same bytes.
            byte[] preparedSignal = await _commandFactory.CreatePrepareSignalForSending().Execute(signal);

            // we use a loop with awaits at the beginning because the send command blocks for the transmission time
            // of a single repetition of the signal - this allows the message to be received before each repetition.
            int repeatIdx = 0;
            while(repeatIdx < repeatCount)
            {
                await Task.Yield();
                // Cancellation is checked before each repeat, so a cancel takes effect after the
                // current send finishes.
                ct.ThrowIfCancellationRequested();

                await _commandFactory.CreateSendSignalCommand().Execute(preparedSignal, ct);
                repeatIdx++;
            }
        }

        public async Task SendSignalMacro(IEnumerable<string> signals, CancellationToken ct)
        {
            // Materialized once so that the null and empty check and the loop see the same items.
            List<string> signalsList = signals?.ToList();
            if(signalsList == null || signalsList.Count == 0)
            {
                throw new SignalFormatException($"Cannot send null or empty signal list.");
            }

            foreach(string oneSignal in signalsList)
            {
                await SendSignal(oneSignal, ct);
                // The delay follows every signal, the last one included, so a three-signal macro
                // spends at least 2400 ms in delays.
                await Task.Delay(MacroInterSignalDelayMs, ct);
            }
        }

        /// <summary>
        /// Sends nothing; this is only a cancellable wait.
        /// </summary>
        public Task SendDelay(int delayMs, CancellationToken ct)
        {
            return Task.Delay(delayMs, ct);
        }


        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Task DisposeAsync()
        {
            return _commandFactory?.CreateExitOperationCommand().Execute();
        }

        private void Dispose(bool disposing)
        {
            if(!disposing)
            {
                return;
            }

            // Dispose cannot await, so the exit command runs fire-and-forget with errors logged.
            TaskUtilities.FireAndForget(DisposeAsync(), _logger);
        }
        
        #endregion
    }
}
