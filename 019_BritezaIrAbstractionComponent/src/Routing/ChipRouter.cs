/*
 * Routes IR learning, sending and firmware calls to chip-specific handlers over one serial
 * connection, opening the port before each call and disconnecting after it. Every public call goes
 * through EnsureConnected, which either auto-detects a chip by probing each available port or
 * reconnects to the port remembered in the connection handler's ConnectionInfo.
 * SetCachedConnection builds a chip-specific command factory and puts the learner, senders and
 * firmware handler on top of it, and ClearCachedConnection tears them down again. A learning or
 * continuous-send session is tracked in _longRunningOpType so that another port command stops it
 * first. A failed command may drop the cache so that the next call re-detects the chip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Commands;
using Briteza.IrAbstractionComponent.Commands.GewaIr;
using Briteza.IrAbstractionComponent.Commands.HbgIr;
using Briteza.IrAbstractionComponent.Commands.BritezaMicroIr;
using Briteza.IrAbstractionComponent.Connection;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.Firmware;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.SignalLearning;
using Briteza.IrAbstractionComponent.SignalLearning.GewaIr;
using Briteza.IrAbstractionComponent.SignalLearning.HbgIr;
using Briteza.IrAbstractionComponent.SignalLearning.BritezaMicroIr;
using Briteza.IrAbstractionComponent.SignalSending;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.Routing
{
    internal class ChipRouter : IChipRouter
    {
        /// <summary>
        /// Extra attempts after the first failed reconnect in EnsureConnected, so a cached port is
        /// tried four times in all before giving up.
        /// </summary>
        private const int ConnectionRetryAttempts = 3;
        private readonly ISerialPortWrapper _serialPortWrapper;
        private readonly ILogger _logger;
        /// <summary>
        /// True only for the constructor that builds its own ConnectionHandler; it decides whether
        /// a lost or failing port leads to re-detection or to an exception.
        /// </summary>
        private readonly bool _autoDetect;
        /// <summary>
        /// The four handlers below are rebuilt together by SetCachedConnection and released by
        /// ClearCachedConnection; they are only meaningful while _cachedHandlersEstablished is
        /// true.
        /// </summary>
        private ISignalLearner _cachedSignalLearner;
        private ISignalSender _cachedSignalSender;
        private IContinuousSignalSender _cachedContinuousSignalSender;
        private IFirmwareHandler _cachedFirmwareHandler;
        /// <summary>
        /// Set last in SetCachedConnection and first in ClearCachedConnection, so it is true only
        /// while every handler above has been built.
        /// </summary>
        private bool _cachedHandlersEstablished;
        /// <summary>
        /// Null when no session is running. Stop methods and learning events reset it with default,
        /// which for this nullable type is null.
        /// </summary>
        private LongRunningOpType? _longRunningOpType;
        private IConnectionHandler _connectionHandler;

        private enum LongRunningOpType
        {
            Learning,
            ContinuousSending
        }
        
        /// <summary>
        /// Starts with no cached handlers, so the first operation finds _cachedHandlersEstablished
        /// false and auto-detects the chip.
        /// </summary>
        public ChipRouter(ISerialPortWrapper serialPortWrapper, ILogger logger)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
            
            _connectionHandler = new ConnectionHandler(serialPortWrapper, logger);
            _logger = logger;
            _autoDetect = true;
        }

        /// <summary>
        /// Takes a handler that must already hold ConnectionInfo; auto-detection is off, so that
        /// port is the only one this router will use.
        /// </summary>
        public ChipRouter(IConnectionHandler connectionHandler, ISerialPortWrapper serialPortWrapper, ILogger logger)
        {
            _connectionHandler = connectionHandler ?? throw new ArgumentNullException();
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
            _logger = logger;
            
            if (connectionHandler.ConnectionInfo == null)
            {
                throw new ConnectionNotEstablishedException(
                    "The provided IConnectionHandler has not yet established a connection.");
            }

            _autoDetect = false;
            // SetCachedConnection sees the same handler reference, skips the only await in its
            // body and so builds the handlers synchronously before the constructor returns; an
            // unknown chip type surfaces as a faulted task given to FireAndForget rather than as a
            // constructor exception.
            TaskUtilities.FireAndForget(SetCachedConnection(connectionHandler), _logger);
        }
        
        public event EventHandler OnReadyForButtonPress;
        public event EventHandler OnReadyForButtonRelease;
        public event EventHandler OnLearningSucceeded;
        public event EventHandler OnLearningFailed;
        public event EventHandler OnLearningStopped;
        public event EventHandler OnLearningTimedOut;

        /// <summary>
        /// Calls EnsureConnected directly instead of PerformPortOperation, so the port is not
        /// disconnected afterwards and stays open for the learner. It is closed later by
        /// HandleLearningEvent or by StopSignalLearning.
        /// </summary>
        public async Task StartSignalLearning()
        {
            await EnsureConnected();
            _longRunningOpType = LongRunningOpType.Learning;
            await _cachedSignalLearner.StartSignalLearning();
        }

        public async Task StopSignalLearning()
        {
            // Cleared before PerformPortOperation so that call does not treat learning as still
            // running and try to stop it again.
            _longRunningOpType = default;
            await PerformPortOperation(async () =>
            {
                await _cachedSignalLearner.StopSignalLearning();
            });
        }
        
        /// <summary>
        /// Uses the generic PerformPortOperation, which does not look at _longRunningOpType, so a
        /// running session is left as it is.
        /// </summary>
        public async Task<string> GetLearnedSignal()
        {
            return await PerformPortOperation(async () =>
            {
                return await _cachedSignalLearner.GetLearnedSignal();
            });
        }

        public async Task SendSignal(string signal, CancellationToken ct)
        {
            await PerformPortOperation(async () =>
            {
                await _cachedSignalSender.SendSignal(signal, ct);
            });
        }
        
        public async Task SendSignalRepeated(string signal, int repeatCount, CancellationToken ct)
        {
            await PerformPortOperation(async () =>
            {
                await _cachedSignalSender.SendSignalRepeated(signal, repeatCount, ct);
            });
        }
        
        public async Task SendSignalMacro(IEnumerable<string> signals, CancellationToken ct)
        {
            await PerformPortOperation(async () =>
            {
                await _cachedSignalSender.SendSignalMacro(signals, ct);
            });
        }

        
        public async Task SendDelay(int delayMs, CancellationToken ct)
        {
            await PerformPortOperation(async () =>
            {
                await _cachedSignalSender.SendDelay(delayMs, ct);
            });
        }
        
        /// <summary>
        /// Like StartSignalLearning, this leaves the port open after starting;
        /// StopContinuousSending or another port command closes it.
        /// </summary>
        public async Task StartContinuousSending(string signal)
        {
            await EnsureConnected();
            _longRunningOpType = LongRunningOpType.ContinuousSending;
            await _cachedContinuousSignalSender.StartContinuousSending(signal);
        }

        public async Task StopContinuousSending()
        {
            // Cleared first for the same reason as in StopSignalLearning.
            _longRunningOpType = default;
            await PerformPortOperation(async () =>
            {
                await _cachedContinuousSignalSender.StopContinuousSending();
            });
        }

        public async Task SendSignalForDuration(string signal, int sendDurationMs, CancellationToken ct)
        {
            await PerformPortOperation(async () =>
            {
                await _cachedContinuousSignalSender.SendSignalForDuration(signal, sendDurationMs, ct);
            });
        }
        
        /// <summary>
        /// Uses the generic overload, so a running session is not stopped first.
        /// </summary>
        public async Task<string> GetFirmwareVersion()
        {
            return await PerformPortOperation(async () =>
            {
                return await _cachedFirmwareHandler.GetFirmwareVersion();
            });
        }

        public async Task UpdateFirmware()
        {
            await PerformPortOperation(async () =>
            {
                await _cachedFirmwareHandler.UpdateFirmware();
            });
        }
        
        /// <summary>
        /// Dispose(true) does not wait for the cleanup; it hands the DisposeAsync task to
        /// FireAndForget. Callers that need the port released before continuing should await
        /// DisposeAsync instead.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the cached handlers and disconnects the handler through ClearCachedConnection;
        /// the router can auto-detect again afterwards if a further call is made.
        /// </summary>
        public Task DisposeAsync()
        {
            return ClearCachedConnection();
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            
            TaskUtilities.FireAndForget(DisposeAsync(), _logger);
        }

        private void HandleLearningFailed(object sender, EventArgs eventArgs)
            => HandleLearningEvent(OnLearningFailed, sender, eventArgs);

        private void HandleLearningSucceeded(object sender, EventArgs eventArgs)
            => HandleLearningEvent(OnLearningSucceeded, sender, eventArgs);

        private void HandleLearningStopped(object sender, EventArgs eventArgs)
            => HandleLearningEvent(OnLearningStopped, sender, eventArgs);

        private void HandleLearningTimedOut(object sender, EventArgs eventArgs)
            => HandleLearningEvent(OnLearningTimedOut, sender, eventArgs);

        /// <summary>
        /// Shared by the four terminal learning events: the session is marked over and the port is
        /// released before subscribers are told, so a subscriber may start a new command straight
        /// away.
        /// </summary>
        private void HandleLearningEvent(EventHandler eventHandler, object sender, EventArgs eventArgs)
        {
            _longRunningOpType = default;
            TaskUtilities.FireAndForget(_connectionHandler.Disconnect(false), _logger);
            eventHandler?.Invoke(sender, eventArgs);
        }

        /// <summary>
        /// Button prompts only pass the event on; learning is still in progress, so the port and
        /// _longRunningOpType are left alone.
        /// </summary>
        private void HandleReadyForButtonPress(object sender, EventArgs eventArgs)
            => OnReadyForButtonPress?.Invoke(sender, eventArgs);

        private void HandleReadyForButtonRelease(object sender, EventArgs eventArgs)
            => OnReadyForButtonRelease?.Invoke(sender, eventArgs);
        
        /// <summary>
        /// Connects, runs the call, and on failure checks the connection before rethrowing. Because
        /// catch runs before finally, invalidation happens before the disconnect, and the
        /// disconnect runs on success and failure alike.
        /// </summary>
        private async Task<T> PerformPortOperation<T>(Func<Task<T>> func)
        {
            await EnsureConnected();

            T returnValue;
            try
            {
                returnValue = await func.Invoke();
            }
            catch (Exception)
            {
                await MaybeInvalidateConnection();
                throw;
            }
            finally
            {
                await _connectionHandler.Disconnect();
            }

            return returnValue;
        }
        
        private async Task PerformPortOperation(Func<Task> func)
        {
            // If these are non-null we're either learning or sending continuously. In this case we should stop the long
            // running operation before we attempt to perform another one.
            if (_longRunningOpType.HasValue)
            {
                // Copied and cleared before stopping because StopSignalLearning and
                // StopContinuousSending come back through this method; with the field already
                // null, that nested call goes straight to connecting and cannot loop.
                LongRunningOpType? opType = _longRunningOpType;
                _longRunningOpType = null;
                switch (opType)
                {
                    case LongRunningOpType.Learning:
                        _logger?.Warning("Received a command while learning. Stopping.");
                        await StopSignalLearning();
                        break;
                    case LongRunningOpType.ContinuousSending:
                        _logger?.Warning("Received a command while continuous sending. Stopping.");
                        await StopContinuousSending();
                        break;
                    default:
                        break;
                }
            }

            // Called after any stop, since the stop's own PerformPortOperation disconnected the
            // port in its finally block.
            await EnsureConnected();

            try
            {
                await func.Invoke();
            }
            catch (Exception)
            {
                await MaybeInvalidateConnection();
                throw;
            }
            finally
            {
                await _connectionHandler.Disconnect();
            }
        }
        
        private async Task EnsureConnected()
        {
            // No handlers yet, either at first use with auto-detection or after
            // ClearCachedConnection, so the chip has to be found again.
            if (!_cachedHandlersEstablished)
            {
                // We're not connected. Try to auto detect the port we should connect to.
                if (!await TryAutoDetectAndConnect())
                {
                    throw new ChipNotFoundException("Unable to automatically detect an IR chip.");
                }
                return;
            }

            ConnectionInfo connectionInfo = _connectionHandler.ConnectionInfo;
            if (connectionInfo == null)
            {
                // The non-auto-detect constructor requires ConnectionInfo, so reaching this branch
                // without auto-detection is treated as a broken state; -1 is passed where no port
                // number is known.
                if (!_autoDetect)
                {
                    throw new PortClosedOrUnavailableException(-1, 
                        "Connection info was lost for non auto-detected connection. This should never happen.");
                }
                // We're not connected. Try to auto detect the port we should connect to.
                if (!await TryAutoDetectAndConnect())
                {
                    throw new ChipNotFoundException("Unable to automatically detect an IR chip.");
                }
                return;
            }

            // We previously made a connection and we should re-connect to the same port as before.
            try
            {
                // testConnection is false, so reopening the remembered port skips the handshake
                // used during detection.
                await _connectionHandler.ConnectAtPort(connectionInfo.ChipType, connectionInfo.PortNumber, testConnection: false);
                return;
            }
            catch (Exception e)
            {
                _logger?.Error(e, $"Failed to open port for cached connection on port {connectionInfo.PortNumber}. " +
                                  $"Will retry {ConnectionRetryAttempts} times.");
            }

            // For example, with three retries the log counts down through 2, 1 and 0 more time(s);
            // the loop returns on the first successful ConnectAtPort.
            for (int retryIdx = 0; retryIdx < ConnectionRetryAttempts; retryIdx++)
            {
                try
                {
                    await _connectionHandler.ConnectAtPort(connectionInfo.ChipType, connectionInfo.PortNumber, 
                        testConnection: false);
                    return;
                }
                catch (Exception e)
                {
                    _logger?.Error(e, $"Failed to open port for cached connection on port {connectionInfo.PortNumber}. " +
                                      $"Will retry {ConnectionRetryAttempts - (retryIdx + 1)} more time(s).");
                }
            }

            // After four failed attempts an auto-detecting router searches every port again, while
            // a router bound to a given handler reports the configured port as unavailable.
            if (_autoDetect)
            {
                // If we're here we weren't able to open the port the chip was expected to be on, which means it most
                // likely got plugged into a new port. Try to auto detect it again.
                if (!await TryAutoDetectAndConnect())
                {
                    throw new ChipNotFoundException("Unable to automatically detect an IR chip.");
                }

                return;
            }
                    
            throw new PortClosedOrUnavailableException(connectionInfo.PortNumber,
                $"Unable to connect to chip configured to exist at port {connectionInfo.PortNumber}.");
        }
        
        // Returns whether a connection was successfully detected and established
        private async Task<bool> TryAutoDetectAndConnect()
        {
            // Ports are probed in the order the wrapper returns them and the first one whose
            // handshake yields a known chip type wins.
            List<int> availablePorts = await _serialPortWrapper.QueryAvailablePorts();
            if (availablePorts == null || !availablePorts.Any())
            {
                // With no ports at all the old cache is dropped too, so _cachedHandlersEstablished
                // ends false and the next call tries detection again.
                await ClearCachedConnection();
                return false;
            }
            foreach (int portNumber in availablePorts)
            {
                ChipType type = await DetectChipAtPort(portNumber);
                if (type != ChipType.Unknown)
                {
                    // A fresh handler is a different reference from the current one, so
                    // SetCachedConnection clears the old cache and disconnects the old handler
                    // before adopting it; the port is then opened on the new handler.
                    await SetCachedConnection(
                        new ConnectionHandler(new ConnectionInfo(type, portNumber), _serialPortWrapper, _logger));
                    await _connectionHandler.ConnectAtPort(type, portNumber, testConnection: false);
                    return true;
                }
            }

            // Every port failed the handshake; clearing leaves the router in the same state as
            // before first use.
            await ClearCachedConnection();
            return false;
        }

        private async Task<ChipType> DetectChipAtPort(int portNumber)
        {
            // A null handshake result, as well as an unknown chip type, both give
            // ChipType.Unknown, which TryAutoDetectAndConnect treats as no chip on that port.
            return (await _connectionHandler.TryConnectAndHandshake(portNumber, portNumber))?.ChipType ??
                   ChipType.Unknown;
        }
        
        private async Task SetCachedConnection(IConnectionHandler connectionHandler)
        {
            // Only a different handler replaces the current one; passing the same reference, as
            // the second constructor does, keeps it and just rebuilds the handlers.
            if (_connectionHandler != null && !ReferenceEquals(_connectionHandler, connectionHandler))
            {
                await ClearCachedConnection();
                _connectionHandler = connectionHandler;
            }
            
            ICommandFactory commandFactory;
            ILearnedSignalValidator learnedSignalValidator;
            ChipType type = connectionHandler.ConnectionInfo.ChipType;
            // The chip type picks the command factory and the validator for learned signals; every
            // handler below shares that factory, so all of them speak to the same chip type.
            switch (type)
            {
                case ChipType.Hbg:
                    commandFactory = new HbgCommandFactory(_serialPortWrapper);
                    learnedSignalValidator = new HbgLearnedSignalValidator();
                    break;
                case ChipType.Gewa:
                    commandFactory = new GewaCommandFactory(_serialPortWrapper, _logger);
                    learnedSignalValidator = new GewaLearnedSignalValidator();
                    break;
                case ChipType.BritezaMicro:
                    commandFactory = new BritezaMicroCommandFactory(_serialPortWrapper, _logger);
                    learnedSignalValidator = new BritezaMicroLearnedSignalValidator();
                    break;
                case ChipType.Unknown:
                default:
                    // Unknown and unlisted types throw before any handler is built, leaving
                    // _cachedHandlersEstablished unchanged.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            
            _cachedSignalLearner = new SignalLearner(commandFactory, learnedSignalValidator, _serialPortWrapper,
                _logger);
            // These subscriptions let learner events reach this router's own events and reset the
            // session state; ClearCachedConnection removes them before disposing the learner.
            _cachedSignalLearner.OnReadyForButtonPress += HandleReadyForButtonPress;
            _cachedSignalLearner.OnReadyForButtonRelease += HandleReadyForButtonRelease;
            _cachedSignalLearner.OnLearningSucceeded += HandleLearningSucceeded;
            _cachedSignalLearner.OnLearningFailed += HandleLearningFailed;
            _cachedSignalLearner.OnLearningStopped += HandleLearningStopped;
            _cachedSignalLearner.OnLearningTimedOut += HandleLearningTimedOut;

            _cachedSignalSender = new SignalSender(commandFactory, _logger);
            _cachedContinuousSignalSender = new ContinuousSignalSender(commandFactory, _logger);

            _cachedFirmwareHandler = new FirmwareHandler(commandFactory);

            _cachedHandlersEstablished = true;
        }

        /// <summary>
        /// Marked not established first, so a call that runs during this await chain cannot use
        /// half-released handlers; the handler itself is kept and only disconnected.
        /// </summary>
        private async Task ClearCachedConnection()
        {
            _cachedHandlersEstablished = false;

            if (_cachedSignalLearner != null)
            {
                _cachedSignalLearner.OnReadyForButtonPress -= HandleReadyForButtonPress;
                _cachedSignalLearner.OnReadyForButtonRelease -= HandleReadyForButtonRelease;
                _cachedSignalLearner.OnLearningSucceeded -= HandleLearningSucceeded;
                _cachedSignalLearner.OnLearningFailed -= HandleLearningFailed;
                _cachedSignalLearner.OnLearningStopped -= HandleLearningStopped;
                _cachedSignalLearner.OnLearningTimedOut -= HandleLearningTimedOut;
                _cachedSignalLearner.Dispose();
                _cachedSignalLearner = null;
            }
            if (_cachedSignalSender != null)
            {
                await _cachedSignalSender.DisposeAsync();
                _cachedSignalSender = null;
            }
            if (_cachedContinuousSignalSender != null)
            {
                await _cachedContinuousSignalSender.DisposeAsync();
                _cachedContinuousSignalSender = null;
            }
            // The firmware handler is only dropped, not disposed.
            _cachedFirmwareHandler = null;

            // Clear the connection handler _after_ we release control of the port for any currently cached handlers.
            if (_connectionHandler != null)
            {
                await _connectionHandler.Disconnect(true);
            }
        }

        /// <summary>
        /// Only an auto-detecting router drops its cache when the handler reports the connection
        /// invalid, which makes the next EnsureConnected search all ports again; a router bound to
        /// a given handler keeps its cache and retries the same port.
        /// </summary>
        private async Task MaybeInvalidateConnection()
        {
            if (_autoDetect && !await _connectionHandler.IsConnectionValid())
            {
                await ClearCachedConnection();
            }
        }
    }
}
