/*
 * Public facade that passes every chip operation through a one-slot semaphore to a chip router. It
 * forwards the router's learning events to its own subscribers through an invoke helper.
 * Signal-library lookups go directly to a SQLite-backed library without the semaphore. Each chip
 * operation logs a trace line tagged with a new GUID, awaits a SynchronizationContextRemover and
 * then runs under a token linked to the caller's token and a disposal token. Disposal cancels that
 * token, unhooks the router events and disposes the router.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Commands.CommonImpl;
using Briteza.IrAbstractionComponent.Connection;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.Firmware;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.Routing;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.SignalLearning;
using Briteza.IrAbstractionComponent.SignalLookup;
using Briteza.IrAbstractionComponent.SignalSending;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.IrHandler
{
    /// <summary>
    /// Both constructors defer to Initialize, so all field setup and event wiring lives in one
    /// place.
    /// </summary>
    public sealed class IrHandler : IIrHandler
    {
        private IInvokeHelper _invokeHelper;
        private IChipRouter _chipRouter;
        private ISignalLibrary _signalLibrary;
        private ILogger _logger;

        /// <summary>
        /// Created with one slot, so at most one chip operation holds it at a time; every
        /// DoLockedOperation overload ends up here.
        /// </summary>
        private SemaphoreSlim _commandLock;
        /// <summary>
        /// Its token is linked into every locked operation. DisposeAsync cancels it, disposes it
        /// and sets it to null.
        /// </summary>
        private CancellationTokenSource _disposeCts;

        public IrHandler(
            ISerialPortWrapper serialPortWrapper,
            IInvokeHelper invokeHelper,
            IIrSqliteNetConnection signalLibraryConnection,
            ILogger logger)
        {
            // A null connection handler selects the ChipRouter constructor that takes only the
            // port wrapper and logger.
            Initialize(null, serialPortWrapper, invokeHelper, signalLibraryConnection, logger);
        }

        public IrHandler(
            IConnectionHandler connectionHandler,
            ISerialPortWrapper serialPortWrapper,
            IInvokeHelper invokeHelper,
            IIrSqliteNetConnection signalLibraryConnection,
            ILogger logger)
        {
            if (connectionHandler == null)
            {
                throw new ArgumentNullException();
            }

            // A supplied handler must already hold ConnectionInfo; otherwise construction fails
            // before Initialize runs.
            if (connectionHandler.ConnectionInfo == null)
            {
                throw new ConnectionNotEstablishedException("The provided IConnectionHandler has not yet established a connection.");
            }

            Initialize(connectionHandler, serialPortWrapper, invokeHelper, signalLibraryConnection, logger);
        }

        private void Initialize(
            IConnectionHandler connectionHandler,
            ISerialPortWrapper serialPortWrapper,
            IInvokeHelper invokeHelper,
            IIrSqliteNetConnection signalLibraryConnection,
            ILogger logger)
        {
            // The logger is not checked, so every log call in this class uses the null-conditional
            // operator.
            if (serialPortWrapper == null || invokeHelper == null || signalLibraryConnection == null)
            {
                throw new ArgumentNullException();
            }

            _invokeHelper = invokeHelper;
            // Initialized before the router events are hooked, so the helper is ready before any
            // handler below can call it.
            _invokeHelper.Initialize();
            _logger = logger;
            _disposeCts = new CancellationTokenSource();
            _commandLock = new SemaphoreSlim(1, 1);
            _chipRouter = connectionHandler != null
                ? new ChipRouter(connectionHandler, serialPortWrapper, logger)
                : new ChipRouter(serialPortWrapper, logger);

            // These six subscriptions are removed one-for-one in DisposeAsync; adding a seventh
            // means adding its removal there too.
            _chipRouter.OnLearningFailed += HandleLearningFailed;
            _chipRouter.OnLearningSucceeded += HandleLearningSucceeded;
            _chipRouter.OnLearningStopped += HandleLearningStopped;
            _chipRouter.OnLearningTimedOut += HandleLearningTimedOut;
            _chipRouter.OnReadyForButtonPress += HandleReadyForButtonPress;
            _chipRouter.OnReadyForButtonRelease += HandleReadyForButtonRelease;

            _signalLibrary = new IrSqliteNetSignalLibrary(signalLibraryConnection);
        }

        public async Task StartSignalLearning()
        {
            // The same GUID is passed to the log action of the locked call, so the start trace and
            // the tagged trace from that call can be matched.
            var id = Guid.NewGuid();
            TraceMethod(id);

            // Every chip operation awaits this before the lock, so the wait for the semaphore
            // follows it.
            await new SynchronizationContextRemover();

            // Operations without a caller token use CancellationToken.None, so only disposal can
            // cancel them.
            await DoLockedOperation(() => _chipRouter.StartSignalLearning(), t => TraceMethod(id, t));
        }

        public async Task StopSignalLearning()
        {
            var id = Guid.NewGuid();
            TraceMethod(id);

            await new SynchronizationContextRemover();

            await DoLockedOperation(() => _chipRouter.StopSignalLearning(), t => TraceMethod(id, t));
        }

        public async Task<string> GetLearnedSignal()
        {
            var id = Guid.NewGuid();
            TraceMethod(id);

            await new SynchronizationContextRemover();

            return await DoLockedOperation(() => _chipRouter.GetLearnedSignal(), t => TraceMethod(id, t));
        }

        public async Task SendSignal(string signal, CancellationToken ct = default)
        {
            var id = Guid.NewGuid();
            TraceMethod(id);

            await new SynchronizationContextRemover();

            // Here the caller's token is linked with the disposal token, so either one cancels the
            // send.
            await DoLockedOperation(opCt => _chipRouter.SendSignal(signal, opCt), ct, t => TraceMethod(id, t));
        }

        public async Task SendSignalRepeated(string signal, int repeatCount, CancellationToken ct = default)
        {
            var id = Guid.NewGuid();
            TraceMethod(id);

            await new SynchronizationContextRemover();

            await DoLockedOperation(opCt => _chipRouter.SendSignalRepeated(signal, repeatCount, opCt), ct, t => TraceMethod(id, t));
        }

        public async Task SendSignalMacro(IEnumerable<string> signals, CancellationToken ct = default)
        {
            var id = Guid.NewGuid();
            TraceMethod(id);

            await new SynchronizationContextRemover();

            await DoLockedOperation(opCt => _chipRouter.SendSignalMacro(signals, opCt), ct, t => TraceMethod(id, t));
        }

        public async Task SendDelay(int delayMs, CancellationToken ct = default)
        {
            var id = Guid.NewGuid();
            TraceMethod(id);

            await new SynchronizationContextRemover();

            await DoLockedOperation(opCt => _chipRouter.SendDelay(delayMs, opCt), ct, t => TraceMethod(id, t));
        }

        public async Task StartContinuousSending(string signal)
        {
            var id = Guid.NewGuid();
            TraceMethod(id);

            await new SynchronizationContextRemover();

            // Takes no caller token; once it holds the lock, only disposal cancels it.
            await DoLockedOperation(() => _chipRouter.StartContinuousSending(signal), t => TraceMethod(id, t));
        }

        public async Task StopContinuousSending()
        {
            var id = Guid.NewGuid();
            TraceMethod(id);

            await new SynchronizationContextRemover();

            await DoLockedOperation(() => _chipRouter.StopContinuousSending(), t => TraceMethod(id, t));
        }

        public async Task SendSignalForDuration(string signal, int sendDurationMs, CancellationToken ct = default)
        {
            var id = Guid.NewGuid();
            TraceMethod(id);

            await new SynchronizationContextRemover();

            await DoLockedOperation(opCt => _chipRouter.SendSignalForDuration(signal, sendDurationMs, opCt), ct, t => TraceMethod(id, t));
        }

        /// <summary>
        /// Raised from the private handlers below, through the invoke helper, whenever the router
        /// raises the matching event.
        /// </summary>
        public event EventHandler OnReadyForButtonPress;
        public event EventHandler OnReadyForButtonRelease;
        public event EventHandler OnLearningSucceeded;
        public event EventHandler OnLearningFailed;
        public event EventHandler OnLearningStopped;
        public event EventHandler OnLearningTimedOut;

        public async Task<string> GetFirmwareVersion()
        {
            var id = Guid.NewGuid();
            TraceMethod(id);

            await new SynchronizationContextRemover();

            return await DoLockedOperation(() => _chipRouter.GetFirmwareVersion(), t => TraceMethod(id, t));
        }

        public async Task UpdateFirmware()
        {
            var id = Guid.NewGuid();
            TraceMethod(id);

            await new SynchronizationContextRemover();

            await DoLockedOperation(() => _chipRouter.UpdateFirmware(), t => TraceMethod(id, t));
        }

        /// <summary>
        /// Library queries take no lock and no GUID, so they can run while a chip operation holds
        /// the semaphore.
        /// </summary>
        public IEnumerable<IDeviceType> GetDeviceTypes()
        {
            _logger?.Trace($"{nameof(IrHandler)} -> {nameof(GetDeviceTypes)}()");

            return _signalLibrary.GetDeviceTypes();
        }

        public IEnumerable<IDeviceType> GetDeviceTypes(int brandId)
        {
            // The log names the brand overload by a literal string, so the two GetDeviceTypes
            // calls can be told apart in the trace.
            _logger?.Trace($"{nameof(IrHandler)} -> GetDeviceTypesForBrand()");

            return _signalLibrary.GetDeviceTypes(brandId);
        }

        public IEnumerable<IDeviceBrand> GetDeviceBrands()
        {
            _logger?.Trace($"{nameof(IrHandler)} -> {nameof(GetDeviceBrands)}()");

            return _signalLibrary.GetDeviceBrands();
        }

        public IEnumerable<IDeviceBrand> GetDeviceBrands(int deviceTypeId)
        {
            _logger?.Trace($"{nameof(IrHandler)} -> GetDeviceBrandsForType()");

            return _signalLibrary.GetDeviceBrands(deviceTypeId);
        }

        public IEnumerable<IDeviceModel> GetDeviceModels(int deviceTypeId, int brandId)
        {
            _logger?.Trace($"{nameof(IrHandler)} -> GetBrandAndDeviceTypeModels()");

            return _signalLibrary.GetDeviceModels(deviceTypeId, brandId);
        }

        public IEnumerable<IProntoCode> GetDeviceModelCodes(int modelId)
        {
            _logger?.Trace($"{nameof(IrHandler)} -> {nameof(GetDeviceModelCodes)}()");

            return _signalLibrary.GetDeviceModelCodes(modelId);
        }

        public Version GetLibraryVersion()
        {
            _logger?.Trace($"{nameof(IrHandler)} -> {nameof(GetLibraryVersion)}()");

            return _signalLibrary.GetLibraryVersion();
        }

        /// <summary>
        /// The synchronous path starts DisposeAsync and returns without waiting for the router to
        /// finish disposing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Task DisposeAsync()
        {
            // Cancelling first lets any locked operation using a linked token see cancellation
            // before the router is disposed. The null-conditional calls make a repeated call skip
            // these steps.
            _disposeCts?.Cancel();
            _disposeCts?.Dispose();
            _disposeCts = null;

            // Removing a handler that is not attached has no effect, so running these lines again
            // does not throw.
            _chipRouter.OnLearningFailed -= HandleLearningFailed;
            _chipRouter.OnLearningSucceeded -= HandleLearningSucceeded;
            _chipRouter.OnLearningStopped -= HandleLearningStopped;
            _chipRouter.OnLearningTimedOut -= HandleLearningTimedOut;
            _chipRouter.OnReadyForButtonPress -= HandleReadyForButtonPress;
            _chipRouter.OnReadyForButtonRelease -= HandleReadyForButtonRelease;

            return _chipRouter.DisposeAsync();
        }

        /// <summary>
        /// With no finalizer in this class, only Dispose() reaches here, and always with disposing
        /// set to true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // The pending DisposeAsync task is handed to FireAndForget together with the logger.
            TaskUtilities.FireAndForget(DisposeAsync(), _logger);
        }

        /// <summary>
        /// The async void signature is needed to match EventHandler. The router's raise returns at
        /// the first await, and the sender and args are passed through unchanged.
        /// </summary>
        private async void HandleLearningFailed(object sender, EventArgs eventArgs)
        {
            await _invokeHelper.InvokeIfRequired(() => { OnLearningFailed?.Invoke(sender, eventArgs); });
        }

        private async void HandleLearningSucceeded(object sender, EventArgs eventArgs)
        {
            await _invokeHelper.InvokeIfRequired(() => { OnLearningSucceeded?.Invoke(sender, eventArgs); });
        }

        private async void HandleLearningStopped(object sender, EventArgs eventArgs)
        {
            await _invokeHelper.InvokeIfRequired(() => { OnLearningStopped?.Invoke(sender, eventArgs); });
        }

        private async void HandleLearningTimedOut(object sender, EventArgs eventArgs)
        {
            await _invokeHelper.InvokeIfRequired(() => { OnLearningTimedOut?.Invoke(sender, eventArgs); });
        }

        private async void HandleReadyForButtonPress(object sender, EventArgs eventArgs)
        {
            await _invokeHelper.InvokeIfRequired(() => { OnReadyForButtonPress?.Invoke(sender, eventArgs); });
        }

        private async void HandleReadyForButtonRelease(object sender, EventArgs eventArgs)
        {
            await _invokeHelper.InvokeIfRequired(() => { OnReadyForButtonRelease?.Invoke(sender, eventArgs); });
        }

        /// <summary>
        /// The overloads chain down to the generic token version: these two drop the token with
        /// CancellationToken.None.
        /// </summary>
        private Task DoLockedOperation(Func<Task> op, Action<string> logAction = null)
        {
            return DoLockedOperation(_ => op(), CancellationToken.None, logAction);
        }

        private Task<T> DoLockedOperation<T>(Func<Task<T>> op, Action<string> logAction = null)
        {
            return DoLockedOperation(_ => op(), CancellationToken.None, logAction);
        }

        private Task DoLockedOperation(Func<CancellationToken, Task> op, CancellationToken ct = default, Action<string> logAction = null)
        {
            // A non-generic operation is wrapped to return a dummy 0, so all paths share the
            // generic implementation.
            return DoLockedOperation(async opCt => { await op(opCt); return 0; }, ct, logAction);
        }

        private async Task<T> DoLockedOperation<T>(Func<CancellationToken, Task<T>> op, CancellationToken ct = default, Action<string> logAction = null)
        {
            // The linked source is disposed only after the awaited locked operation completes,
            // because the await is inside the using block.
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, _disposeCts.Token))
            {
                return await _commandLock.DoLockedOperation(op, linkedCts.Token, logAction);
            }
        }

        /// <summary>
        /// CallerMemberName fills in the public method name. The start trace has no tag, and the
        /// log action adds one on the later trace.
        /// </summary>
        private void TraceMethod(Guid id, string appendTag = null, [CallerMemberName] string callerName = null)
        {
            _logger?.Trace($"{nameof(IrHandler)} -> {callerName}() ID={id} {appendTag}");
        }
    }
}
