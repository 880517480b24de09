/*
 * Repeats one prepared IR signal in a background loop until stopped. A one-shot timer stops
 * sending after 12 seconds. Only one session runs at a time: _sendCts is non-null while a session
 * is active and is claimed with an atomic compare-exchange. StartContinuousSending clears the read
 * buffer, prepares the signal, launches SendContinuously fire-and-forget and arms the timer.
 * StopContinuousSending disarms the timer, cancels and drops the token source, and sends the exit
 * command. SendSignalForDuration wraps a start, a clamped delay and a stop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Commands;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.SignalSending
{
    internal class ContinuousSignalSender : IContinuousSignalSender
    {
        /// <summary>
        /// Together with the maximum below, this bounds the duration in SendSignalForDuration.
        /// </summary>
        internal const int MinimumSendDurationMs = 200;

        internal const int MaximumSendDurationMs = 3000;

        /// <summary>
        /// Safety cap on an open-ended StartContinuousSending, enforced by _timeoutTimer.
        /// </summary>
        internal const int MaximumContinuousSendDurationMs = 12000;

        private readonly ICommandFactory _commandFactory;

        private readonly ILogger _logger;

        private readonly Timer _timeoutTimer;

        private CancellationTokenSource _sendCts;

        public ContinuousSignalSender(ICommandFactory commandFactory, ILogger logger)
        {
            _commandFactory = commandFactory ?? throw new ArgumentNullException();

            _logger = logger;
            // The timer is created disarmed. Its callback cannot await, so stopping runs
            // fire-and-forget with errors logged.
            _timeoutTimer = new Timer((o) =>
                                              {
                                                  TaskUtilities.FireAndForget(StopContinuousSending(), _logger);
                                              }, null, Timeout.Infinite, Timeout.Infinite);
        }

        public async Task StartContinuousSending(string signal)
        {
            // A quick early check; the compare-exchange below settles a race between two callers.
            if(_sendCts != null)
            {
                throw new AlreadyContinuousSendingException($"Cannot start continuous sending - already continuous sending.");
            }

            if(string.IsNullOrWhiteSpace(signal))
            {
                throw new SignalFormatException("Cannot start sending a null or empty signal continuously.");
            }

            var cts = new CancellationTokenSource();
            // Claims the session only if no other token source is stored; the loser disposes its
            // own token source and throws.
            if(Interlocked.CompareExchange(ref _sendCts, cts, null) != null)
            {
                cts.Dispose();
                throw new AlreadyContinuousSendingException($"Cannot start continuous sending - already continuous sending.");
            }
            CancellationToken token = cts.Token;

            // The token source is reserved before preparation and released if clear or
            // prepare fails, so the sender is free to start again.
            byte[] preparedSignal;
            try
            {
                await _commandFactory.CreateClearReadBufferCommand().Execute();
                preparedSignal = await _commandFactory.CreatePrepareSignalForSending().Execute(signal);
            }
            catch
            {
                Interlocked.CompareExchange(ref _sendCts, null, cts);
                cts.Dispose();
                throw;
            }

            // If StopContinuousSending ran during preparation, it already cancelled this token, so
            // nothing is started and the timer stays disarmed.
            if(token.IsCancellationRequested)
            {
                return;
            }
            TaskUtilities.FireAndForget(SendContinuously(preparedSignal, token), _logger);

            // A period of Infinite makes this a single firing 12000 ms after the start.
            _timeoutTimer.Change(MaximumContinuousSendDurationMs, Timeout.Infinite);
        }

        public async Task StopContinuousSending()
        {
            _timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);

            // With no active session, a stop only disarms the timer and sends no exit command.
            if(_sendCts != null)
            {
                _sendCts.Cancel();
                _sendCts.Dispose();
                _sendCts = null;

                if(_commandFactory != null)
                {
                    await _commandFactory.CreateExitOperationCommand().Execute();
                }
            }
        }

        public async Task SendSignalForDuration(string signal, int sendDurationMs, CancellationToken ct)
        {
            if(string.IsNullOrWhiteSpace(signal))
            {
                throw new SignalFormatException("Cannot send null or empty signal.");
            }

            // For example, 50 ms becomes 200 ms and 5000 ms becomes 3000 ms.
            if(sendDurationMs < MinimumSendDurationMs)
            {
                sendDurationMs = MinimumSendDurationMs;
            }

            if(sendDurationMs > MaximumSendDurationMs)
            {
                sendDurationMs = MaximumSendDurationMs;
            }

            try
            {
                ct.ThrowIfCancellationRequested();
                await StartContinuousSending(signal);
                await Task.Delay(sendDurationMs, ct);
            }
            catch
            {
                // On cancellation or failure, sending is stopped before rethrowing so that the
                // loop does not outlive the call.
                await StopContinuousSending();
                throw;
            }

            await StopContinuousSending();
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public async Task DisposeAsync()
        {
            // The stop runs before the timer is disposed, so a pending timeout cannot fire into a
            // disposed sender.
            await StopContinuousSending();
            _timeoutTimer.Dispose();
        }

        private void Dispose(bool disposing)
        {
            if(!disposing)
            {
                return;
            }

            // Dispose cannot await, so the asynchronous cleanup runs fire-and-forget with errors
            // logged.
            TaskUtilities.FireAndForget(DisposeAsync(), _logger);
        }

        #endregion

        #region Private Methods

        private async Task SendContinuously(byte[] signal, CancellationToken ct)
        {
            try
            {
                while(!ct.IsCancellationRequested)
                {
                    // Yielding each pass keeps the loop from running synchronously on the caller
                    // that started it.
                    await Task.Yield();
                    // The token is handed to the send command so that a stop can also end a send
                    // in progress.
                    await _commandFactory.CreateSendSignalCommand().Execute(signal, ct);
                }
            }
            catch(OperationCanceledException)
            {
                // nothing to do.
            }
        }

        #endregion
    }
}
