/*
 * Runs a learning session against the IR chip by polling the serial port on three thread-pool
 * timers. A 1 ms timer appends raw bytes to a shared buffer. A 100 ms timer hands that buffer to a
 * chip-specific ILearnedSignalValidator and turns its verdict into events. A 500 ms timer counts
 * ticks toward a timeout. StartSignalLearning must run first. Success, failure, timeout and an
 * explicit stop all pass through InternalStopLearning, which halts the timers and sends the exit
 * command before the matching event is raised. GetLearnedSignal then converts the buffer into a
 * signal string.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Commands;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.SerialPortWrapper;

namespace Briteza.IrAbstractionComponent.SignalLearning
{
    internal class SignalLearner : ISignalLearner
    {
        /// <summary>
        /// This counts ticks of the 500 ms timer, so a session times out after roughly 20 seconds.
        /// </summary>
        private const int TimeOutLimit = 40;

        private readonly ICommandFactory _commandFactory;
        private readonly ILearnedSignalValidator _learnedSignalValidator;
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ILogger _logger;

        /// <summary>
        /// Validators receive this list by ref and may clear it, and a retrieval replaces it
        /// entirely, so it cannot be readonly.
        /// </summary>
        private List<byte> _learnedBytes;
        /// <summary>
        /// A separate lock object is needed because the list reference itself can change.
        /// </summary>
        private readonly object _learnedBytesLock = new object();

        private Timer _receiveData1MsTimer;
        private Timer _validateData100MsTimer;
        private Timer _timeoutCounter500MsTimer;

        private int _timeOutCounter;

        /// <summary>
        /// Set only after the start command succeeds and cleared by InternalStopLearning; a second
        /// start while it is set throws.
        /// </summary>
        private bool _isLearning;
        /// <summary>
        /// Guards against overlapping read callbacks, because the 1 ms timer keeps firing while a
        /// read is still awaiting.
        /// </summary>
        private bool _isReading;
        /// <summary>
        /// Guards against overlapping validation callbacks when a dispatch awaits longer than 100
        /// ms.
        /// </summary>
        private bool _isCheckingSignalStatus;

        public SignalLearner(ICommandFactory commandFactory, ILearnedSignalValidator learnedSignalValidator, ISerialPortWrapper serialPortWrapper, ILogger logger)
        {
            _commandFactory = commandFactory ?? throw new ArgumentNullException();
            _learnedSignalValidator = learnedSignalValidator ?? throw new ArgumentNullException();
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
            // The logger is optional, and every use of it is null-conditional.
            _logger = logger;

            _learnedBytes = new List<byte>();

            InitializeTimers();
        }

        #region ISignalLearning Implementation

        public event EventHandler OnReadyForButtonPress;
        public event EventHandler OnReadyForButtonRelease;
        public event EventHandler OnLearningSucceeded;
        public event EventHandler OnLearningFailed;
        public event EventHandler OnLearningStopped;
        public event EventHandler OnLearningTimedOut;

        public async Task StartSignalLearning()
        {
            if(_isLearning)
            {
                throw new AlreadyLearningException($"Cannot start signal learning - already in progress.");
            }

            _timeOutCounter = 0;
            if(_learnedBytes == null)
            {
                _learnedBytes = new List<byte>();
            }
            _learnedBytes.Clear();
            // Clears the read buffer so that stale bytes from earlier commands are not taken as
            // learning data.
            await _commandFactory.CreateClearReadBufferCommand().Execute();

            await _commandFactory.CreateStartSignalLearningCommand().Execute();
            // If the start command throws, the flag stays false and a later start is still
            // allowed.
            _isLearning = true;

            StartAllTimers();
            // Raised immediately because some validators never report ReadyForButtonPress
            // themselves.
            ReadyForButtonPress();
        }

        /// <summary>
        /// Failures while stopping are logged rather than thrown, and OnLearningStopped is raised
        /// in either case.
        /// </summary>
        public async Task StopSignalLearning()
        {
            try
            {
                await InternalStopLearning();
            }
            catch(Exception e)
            {
                _logger?.Error(e, $"{nameof(SignalLearner)} LearningStopped failed to stop signal learning.");
            }
            finally
            {
                OnLearningStopped?.Invoke(this, EventArgs.Empty);
            }
        }

        public async Task<string> GetLearnedSignal()
        {
            // Passes the current buffer, which after a retrieval holds the list returned by the
            // retrieve command.
            return await _commandFactory.CreateConstructLearnedSignalCommand().Execute(_learnedBytes);
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only stops and disposes the timers; no exit command is sent to the chip.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(disposing)
            {
                StopAllTimers();
                DisposeAllTimers();
            }
        }

        #endregion

        #region Private Methods

        private void InitializeTimers()
        {
            // Each timer is created with an infinite due time, so it stays idle until
            // StartAllTimers.
            _receiveData1MsTimer = new Timer(OnReceiveData1MsTimerCallback, null, Timeout.Infinite, 1);
            _validateData100MsTimer = new Timer(OnValidateData100MsTimerCallback, null, Timeout.Infinite, 100);
            _timeoutCounter500MsTimer = new Timer(OnTimeoutCounter500MsTimerCallback, null, Timeout.Infinite, 500);
        }

        /// <summary>
        /// This is async void, so every exception is caught inside and logged rather than escaping.
        /// </summary>
        private async void OnReceiveData1MsTimerCallback(object state)
        {
            if(_isReading)
            {
                return;
            }

            _isReading = true;

            try
            {
                byte[] bytes = await _serialPortWrapper.Read();

                if(bytes.Length == 0)
                {
                    // An empty read releases the guard early and leaves the buffer untouched.
                    _isReading = false;
                    return;
                }

                // The lock keeps appends from interleaving with a validator that is reading or
                // clearing the list.
                lock(_learnedBytesLock)
                {
                    foreach(byte oneByte in bytes)
                    {
                        _learnedBytes.Add(oneByte);
                    }
                }
            }
            catch(Exception e)
            {
                _logger?.Error(e, "SignalLearner 1 ms timer receive data callback error");
            }

            // Reached after an exception too, since the catch does not rethrow.
            _isReading = false;
        }

        private async void OnValidateData100MsTimerCallback(object state)
        {
            if(_isCheckingSignalStatus)
            {
                return;
            }

            _isCheckingSignalStatus = true;

            try
            {
                LearningStatus status;
                lock(_learnedBytesLock)
                {
                    // The list is passed by ref under the lock, so a validator that clears it
                    // clears the same buffer the reader fills.
                    status = _learnedSignalValidator.ValidateLearningSignal(ref _learnedBytes, _logger);
                }
                switch(status)
                {
                    case LearningStatus.ReadyForButtonPress:
                        ReadyForButtonPress();
                        break;
                    case LearningStatus.ReadyForButtonRelease:
                        ReadyForButtonRelease();
                        break;
                    case LearningStatus.ReadyForSignalRetrieval:
                        // Reading and validating pause while the chip's data is fetched, but the
                        // 500 ms timeout timer keeps running.
                        _receiveData1MsTimer.Change(Timeout.Infinite, 1);
                        _validateData100MsTimer.Change(Timeout.Infinite, 100);
                        List<byte> initialLearnedBytes = _learnedBytes;
                        _learnedBytes = await _commandFactory.CreateRetrieveLearnedSignalCommand().Execute(_learnedBytes);
                        // Success needs a non-empty list that is a new instance; getting the same
                        // list back counts as failure.
                        if(_learnedBytes != null && _learnedBytes.Count > 0 && !ReferenceEquals(_learnedBytes, initialLearnedBytes))
                        {
                            await LearningSuccess();
                        }
                        else
                        {
                            await LearningFailed();
                        }

                        break;
                    case LearningStatus.Success:
                        await LearningSuccess();
                        break;
                    case LearningStatus.Failed:
                        await LearningFailed();
                        break;
                    case LearningStatus.Learning:
                        // nothing to do.
                        break;
                }
            }
            catch(Exception e)
            {
                _logger?.Error(e, "SignalLearner 100 ms validate data timer callback error");
                // Any exception during validation or dispatch ends the session as failed.
                await LearningFailed();
            }

            _isCheckingSignalStatus = false;
        }

        private async void OnTimeoutCounter500MsTimerCallback(object state)
        {
            try
            {
                // The counter is read before it is incremented. The first tick at 0 ms sees 0, so
                // the limit is reached on the 41st tick, at about 20000 ms.
                if(_timeOutCounter >= TimeOutLimit)
                {
                    await LearningTimedOut();
                }
            }
            catch(Exception e)
            {
                _logger?.Error(e, "SignalLearner 500 ms timeout counter timer callback error");
            }

            _timeOutCounter++;
        }

        private void StartAllTimers()
        {
            // A due time of 0 starts each timer right away, with its period kept as it was
            // created.
            _receiveData1MsTimer.Change(0, 1);
            _validateData100MsTimer.Change(0, 100);
            _timeoutCounter500MsTimer.Change(0, 500);
        }

        private void StopAllTimers()
        {
            _receiveData1MsTimer.Change(Timeout.Infinite, 1);
            _validateData100MsTimer.Change(Timeout.Infinite, 100);
            _timeoutCounter500MsTimer.Change(Timeout.Infinite, 500);
        }

        private void DisposeAllTimers()
        {
            _receiveData1MsTimer.Dispose();
            _validateData100MsTimer.Dispose();
            _timeoutCounter500MsTimer.Dispose();
        }


        private void ReadyForButtonPress()
        {
            OnReadyForButtonPress?.Invoke(this, EventArgs.Empty);
        }

        private void ReadyForButtonRelease()
        {
            OnReadyForButtonRelease?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The event is raised in finally, so subscribers are told even when the exit command
        /// throws.
        /// </summary>
        private async Task LearningFailed()
        {
            try
            {
                await InternalStopLearning();
            }
            catch(Exception e)
            {
                _logger?.Error(e, $"{nameof(SignalLearner)} {nameof(LearningFailed)} failed to stop signal learning.");
            }
            finally
            {
                OnLearningFailed?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task LearningSuccess()
        {
            try
            {
                await InternalStopLearning();
            }
            catch(Exception e)
            {
                _logger?.Error(e, $"{nameof(SignalLearner)} {nameof(LearningSuccess)} failed to stop signal learning.");
            }
            finally
            {
                OnLearningSucceeded?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task LearningTimedOut()
        {
            try
            {
                await InternalStopLearning();
            }
            catch(Exception e)
            {
                _logger?.Error(e, $"{nameof(SignalLearner)} LearningTimeout failed to stop signal learning.");
            }
            finally
            {
                OnLearningTimedOut?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task InternalStopLearning()
        {
            StopAllTimers();
            // Reset here so that every ending path leaves the counter ready for the next start.
            _timeOutCounter = 0;

            await _commandFactory.CreateExitOperationCommand().Execute();
            // Cleared only after the exit command completes; if it throws, the flag stays set.
            _isLearning = false;
        }

        #endregion
    }
}
