using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Briteza.AccessIt;
using Briteza.LanguageModel.Core.Impl;

namespace Snap.Core
{
    public class AccessItService : INotifyPropertyChanged, IApplicationEventHandler, IDisposable
    {
        /// <summary>
        /// Starts Disconnected with no active device. The first send or TryConnectDevice picks and
        /// connects one.
        /// </summary>
        public AccessItService(ILogger<AccessItService> logger, IAccessItDeviceFactory deviceFactory, IAccessItPropertyStore propertyStore)
        {
            _logger = logger;
            // A null factory or store throws ArgumentException, not ArgumentNullException. The
            // logger may be null.
            _deviceFactory = deviceFactory ?? throw new ArgumentException("missing deviceFactory");
            _propertyStore = propertyStore ?? throw new ArgumentException("missing propertyStore");

            _deviceLock = new SemaphoreSlim(1, 1);
            _state = AccessItState.Disconnected;

            // The service registers for app events here and unregisters only when it is disposed.
            _appEventService = CoreIoc.Provider.Resolve<IApplicationEventService>();
            _appEventService.RegisterApplicationEventHandler(this);

            _propertyStore.PropertyChanged += OnPropertyStorePropertyChanged;
        }

        public IAccessItUiDelegate Delegate { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        #region - Properties -
        public KeyboardLed KeyboardLed
        {
            get => _keyboardLed;
            private set => SetField(ref _keyboardLed, value);
        }

        public AccessItState State
        {
            get => _state;
            private set => SetField(ref _state, value);
        }

        public string DeviceName
        {
            get => _deviceName;
            private set => SetField(ref _deviceName, value);
        }
        #endregion

        #region - Public sending methods-
        public Task<bool> Press(KeyboardEvent kEvent) => PressAndWait(kEvent, 0);
        public Task<bool> Release(KeyboardEvent kEvent) => ReleaseAndWait(kEvent, 0);
        public Task<bool> Stroke(KeyboardEvent kEvent) => StrokeAndWait(kEvent, 0);

        public Task<bool> Move(short x, short y) => MoveAndWait(x, y, 0);

        public Task<bool> Click(AccessItClickType clickType, bool hold) => ClickAndWait(clickType, hold, 0);

        public Task<bool> Stroke(string text) => StrokeAndWait(text, 0);

        public Task<bool> PressAndWait(KeyboardEvent kEvent, int millisecondsDelay)
            => TrySendEventAsync(kEvent + KeyboardEvent.Press, true, millisecondsDelay);

        public Task<bool> ReleaseAndWait(KeyboardEvent kEvent, int millisecondsDelay)
            => TrySendEventAsync(kEvent + KeyboardEvent.Release, true, millisecondsDelay);

        public Task<bool> StrokeAndWait(KeyboardEvent kEvent, int millisecondsDelay)
            => TrySendEventAsync(kEvent + KeyboardEvent.Stroke, true, millisecondsDelay);

        /// <summary>
        /// Plain moves do not wait for a device response, unlike clicks, keys and continuous moves.
        /// </summary>
        public Task<bool> MoveAndWait(short x, short y, int millisecondsDelay)
            => TrySendEventAsync(MouseEvent.WithMove(x, y), false, millisecondsDelay);

        public Task<bool> MoveContinuously(short x, short y)
        {
            var mEvent = MouseEvent.WithMove(x, y) + MouseEvent.ContinuousMove;
            return TrySendEventAsync(mEvent, true);
        }

        public async Task<bool> ClickAndWait(AccessItClickType clickType, bool hold, int millisecondsDelay = 0)
        {
            switch (clickType)
            {
                case AccessItClickType.Left:
                {
                    return await TrySendEventAsync(hold ? MouseEvent.LeftPress : MouseEvent.LeftClick, true, millisecondsDelay);
                }

                case AccessItClickType.Right:
                {
                    return await TrySendEventAsync(hold ? MouseEvent.RightPress : MouseEvent.RightClick, true, millisecondsDelay);
                }

                case AccessItClickType.Middle:
                {
                    return await TrySendEventAsync(hold ? MouseEvent.MiddlePress : MouseEvent.MiddleClick, true, millisecondsDelay);
                }

                case AccessItClickType.LeftDouble:
                {
                    // For a double click, the first click has no delay. The requested delay
                    // follows only the second click, and the second click is sent only if the
                    // first one succeeded.
                    var result = await TrySendEventAsync(MouseEvent.LeftClick, true);
                    if (result)
                    {
                        result = await TrySendEventAsync(MouseEvent.LeftClick, true, millisecondsDelay);
                    }
                    return result;
                }

                // Click types not listed here send nothing and report failure.
                default:
                    break;
            }

            return false;
        }

        public async Task<bool> Stop(AccessItEventStream type)
        {
            // Only the Text stream cancels the shared token. Keys, clicks and moves are stopped by
            // sending release events under the lock.
            if (type.HasFlag(AccessItEventStream.Text) && _deviceLockCts != null)
            {
                _deviceLockCts.Cancel();
                _deviceLockCts = null;
            }

            return await DoLockedOperation(async (ct) =>
            {
                if (!await EnsureDeviceReadyLockedAsync())
                {
                    return false;
                }

                return await StopDeviceLockedAsync(type);
            });
        }

        public async Task<bool> StrokeAndWait(string text, int millisecondsDelay = 0)
        {
            return await DoLockedOperation(async (cancellationToken) =>
            {
                using (var tokenEnumerator = BasicTokenizer.GetCodePoints(text).GetEnumerator())
                {
                    bool more = tokenEnumerator.MoveNext();
                    while (more)
                    {
                        var codepoint = tokenEnumerator.Current;
                        more = tokenEnumerator.MoveNext();

                        bool waitForResponse = !more; // only wait on the last one

                        // A cancelled token ends typing between codepoints, never partway through
                        // one, so Alt is never left held. It returns true because a cancel from
                        // Stop or connect is not a send failure.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return true;
                        }

                        if (!await EnsureDeviceReadyLockedAsync())
                        {
                            return false;
                        }

                        // make sure numlock is on, as required for accesscode typing
                        if (!_keyboardLed.HasFlag(KeyboardLed.NumLock))
                        {
                            // An LED state with no NumLock flag sends a NumLock stroke before the
                            // codepoint. This state includes None, which is what
                            // TryDisconnectLockedAsync resets it to.
                            if (!await TrySendEventLockedAsync(KeyboardEvent.NumLock + KeyboardEvent.Stroke, true, 0, CancellationToken.None))
                            {
                                return false;
                            }
                        }


                        // Each codepoint is typed as an Alt code: hold left Alt, stroke keypad 0,
                        // stroke the decimal digits of the codepoint, then release Alt. For
                        // example, codepoint 233 sends LAlt press, Keypad_0, Keypad_2, Keypad_3,
                        // Keypad_3, LAlt release.
                        var events = new List<KeyboardEvent>();

                        // initiate AltPress
                        events.Add(KeyboardEvent.LAlt + KeyboardEvent.Press);

                        // start accesscode
                        events.Add(KeyboardEvent.Keypad_0 + KeyboardEvent.Stroke);

                        // add codepoint number keys
                        int i = codepoint;
                        var numKeys = new List<KeyboardEvent>();
                        // Digits come out least significant first (233 gives 3, 3, 2), so the list
                        // is reversed below. Codepoint 0 adds no digit keys, leaving only Alt,
                        // keypad 0 and the Alt release.
                        while (i > 0)
                        {
                            var mod = i % 10;
                            i /= 10;
                            // _numKeys is indexed by digit value, so mod must stay in 0..9. That
                            // holds only while the codepoint is not negative.
                            numKeys.Add(_numKeys[mod] + KeyboardEvent.Stroke);
                        }
                        numKeys.Reverse();
                        events.AddRange(numKeys);

                        // finish sending UnicodePoint
                        events.Add(KeyboardEvent.LAlt + KeyboardEvent.Release);

                        foreach (var kEvent in events)
                        {
                            // waitForResponse is false for every event of every codepoint except
                            // the last one. All events of the last codepoint wait, so the method
                            // returns only after the device has answered the final keys.
                            if (!await TrySendEventLockedAsync(kEvent, waitForResponse, 0, CancellationToken.None))
                            {
                                return false;
                            }
                        }
                    }
                }

                await TryDelayLockedAsync(millisecondsDelay, cancellationToken);

                return true;
            });
        }

        public async Task<bool> TryConnectDevice()
        {
            // if we're waiting for a query result, this is called by the application only when the app is becoming active
            // so just ignore if we're waiting for a query result
            // if we don't ignore it, intially connecting is likely to connect to the disconnected device many times before conecting
            if (_waitingForDevice)
            {
                return true; // returning true since there isn't a failure
            }

            // This cancels any text being typed, so the connect does not wait behind a long
            // string.
            if (_deviceLockCts != null)
            {
                _deviceLockCts.Cancel();
                _deviceLockCts = null;
            }

            // The result is true whether or not a device was picked or connected. Only a skipped
            // or failed operation gives a different result.
            return await DoLockedOperation(async (ct) =>
            {
                // reset query for device
                _lastQueryForDeviceTime = null;

                // if currently connected to any accessit device, stop it and disconnect
                // if this fails, will just abandon the current device
                // disconnect() will fail if the device is not authorized
                if (_activeDevice != null && _activeDevice.IsConnected)
                {
                    await StopDeviceLockedAsync(AccessItEventStream.Keys | AccessItEventStream.Clicks | AccessItEventStream.Moves);
                }
                if (_activeDevice != null)
                {
                    await TryDisconnectLockedAsync();
                }

                // query for a device
                var device = await QueryForAccessItDevice();
                // A null result means no scanner, no Delegate, throttling, or Bluetooth being
                // unavailable. In those cases the active device stays cleared.
                if (device != null)
                {
                    // the user was presented a dialog to scan for a device, queryForDevice only returns if 
                    // a scan was different than the current device, or there was no previous device
                    // so, in any case assume that this should be the default device to use
                    SetActiveDeviceLocked(device);

                    if (await TryConnectLockedAsync())
                    {
                        // this is the only way to change PreferredAccessItDeviceId
                        // therefore, if the user maintains the same device, PreferredAccessItDeviceId will resolve to the same result
                        UpdatePropertyStore(() => _propertyStore.PreferredAccessItDeviceId = _activeDevice.Identifier);
                    }
                }

                return true;
            });
        }
        #endregion

        #region - Application Event Handler -
        public Task OnAppDidBecomeActive()
        {
            // Nothing reconnects here. The next send connects through
            // EnsureDeviceReadyLockedAsync.
            return Task.CompletedTask; // don't act until will resign active
        }

        public Task OnAppWillResignActive() => OnAppSuspendingAsync();

        public Task OnAppSuspendingAsync()
        {
            // Suspending while the device picker is open does nothing, so the user's choice is not
            // lost.
            if (_waitingForDevice)
            {
                return Task.CompletedTask;
            }

            if (_deviceLockCts != null)
            {
                _deviceLockCts.Cancel();
                _deviceLockCts = null;
            }

            return DoLockedOperation(async (ct) =>
            {
                // if currently connected to any accessit device, stop it and disconnect
                // if this fails, will just abandon the current device
                // disconnect() will fail if the device is not authorized
                if (_activeDevice != null && _activeDevice.IsConnected)
                {
                    await StopDeviceLockedAsync(AccessItEventStream.Keys | AccessItEventStream.Clicks | AccessItEventStream.Moves);
                }
                if (_activeDevice != null)
                {
                    await TryDisconnectLockedAsync();
                }

                return true;
            });
        }
        #endregion

        #region - IDisposable Support -
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing) return;
            _appEventService.UnRegisterApplicationEventHandler(this);
        }
        #endregion

        #region - Property Store -
        private void OnPropertyStorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only changes made outside UpdatePropertyStore switch the active device. The switch
            // runs as its own locked operation, and exceptions are handed to the logger.
            if (!_updatingPropertyStore && args.PropertyName.Equals(nameof(IAccessItPropertyStore.PreferredAccessItDeviceId)))
            {
                // the case where _updatingPropertyStore is true means we are already aware of this event
                // coming from an update and we should ignore it
                // all other changes, e.g. from remote syncing, need to be responded to
                SetActiveDeviceAsync(_propertyStore.PreferredAccessItDeviceId).FireAndForget(_logger);
            }
        }
        #endregion

        #region - Device Events Handler -
        private void OnAccessItDeviceKeyboardLedChanged(object sender, KeyboardLed led)
        {
            // The field is compared first. Repeated LED reports with the same value raise nothing.
            if (_keyboardLed != led)
            {
                KeyboardLed = led;
            }
        }

        private void OnAccessItDevicePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // for now, just handle changes to IsConnected
            // the ConnectionStatusChanged event is unreliable on some platforms

            if (args.PropertyName.Equals(nameof(IAccessItDevice.IsConnected), StringComparison.Ordinal))
            {
                OnAccessItDeviceConnectionStatusChanged();
            }
        }

        private void OnAccessItDeviceConnectionStatusChanged()
        {
            if (_activeDevice == null) return;

            // State is derived only from IsConnected here, so any Transmitting flag is dropped.
            var bool_is_connected = _activeDevice.IsConnected;
            State = bool_is_connected ? AccessItState.Connected : AccessItState.Disconnected;

            Delegate?.Notify(bool_is_connected ? AccessItNotification.DeviceConnected : AccessItNotification.DeviceDisconnected);
        }
        #endregion

        #region - Device Implementation -
        private async Task<bool> StopDeviceLockedAsync(AccessItEventStream type)
        {
            // A missing or disconnected device has nothing to stop, so this reports success
            // without sending.
            if (_activeDevice == null) return true; // report success since there was nothing to stop
            if (_activeDevice.IsConnected == false) return true; // nothing connected, so just return OK

            var result = true;

            // Each stream is stopped only while the earlier ones succeeded. The first failure
            // skips the rest.
            if (result && type.HasFlag(AccessItEventStream.Keys))
            {
                result &= await TrySendEventLockedAsync(KeyboardEvent.None + KeyboardEvent.Release, true, 0, CancellationToken.None);
            }

            if (result && type.HasFlag(AccessItEventStream.Clicks))
            {
                result &= await TrySendEventLockedAsync(MouseEvent.LeftRelease + MouseEvent.RightRelease + MouseEvent.MiddleRelease, true, 0, CancellationToken.None);
            }

            if (result && type.HasFlag(AccessItEventStream.Moves))
            {
                // The move left by one and back by one has no net motion. The result of the second
                // move is not folded into the returned value.
                result &= await TrySendEventLockedAsync(MouseEvent.WithMove(-1, 0), true, 0, CancellationToken.None);
                if (result)
                {
                    await TrySendEventLockedAsync(MouseEvent.WithMove(1, 0), true, 0, CancellationToken.None);
                }
            }

            return result;
        }

        private async Task<bool> SetActiveDeviceAsync(string deviceId)
        {
            return await DoLockedOperation(async (ct) =>
            {
                // Switching to a different identifier disconnects the current device first,
                // because SetActiveDeviceLocked refuses to replace an active device.
                if (_activeDevice != null)
                {
                    // if not the same device, disconnect
                    if (!_activeDevice.Identifier.Equals(deviceId, StringComparison.Ordinal))
                    {
                        await TryDisconnectLockedAsync();
                    }
                }

                await SetActiveDeviceLockedAsync(deviceId);

                return true;
            });
        }

        private async Task<bool> SetActiveDeviceLockedAsync(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
                return false;

            // no change
            if (_activeDevice != null && _activeDevice.Identifier.Equals(deviceId, StringComparison.Ordinal))
                return true;

            try
            {
                var device = await _deviceFactory.FactoryDeviceFromIdAsync(deviceId);
                return SetActiveDeviceLocked(device);
            }
            catch (AccessItBluetoothLeUnavailbleException)
            {
                Delegate?.Notify(AccessItNotification.BluetoothNotAvailable);
                return false;
            }
            catch (AccessItConnectionFailureException)
            {
                return false;
            }
        }

        private bool SetActiveDeviceLocked(IAccessItDevice device)
        {
            if (device == null) return false;

            // An existing active device is never replaced here. The result is true only when the
            // new device has the same identifier. Callers must run TryDisconnectLockedAsync first,
            // which nulls _activeDevice.
            if (_activeDevice != null)
            {
                return _activeDevice.Identifier.Equals(device.Identifier, StringComparison.Ordinal);
            }

            _activeDevice = device;

            // register for all device events
            _activeDevice.HostDeviceKeyboardLedChanged += OnAccessItDeviceKeyboardLedChanged;
            _activeDevice.PropertyChanged += OnAccessItDevicePropertyChanged;

            DeviceName = _activeDevice.DisplayName;

            return true;
        }

        private async Task<bool> TryConnectLockedAsync()
        {
            if (_activeDevice == null)
            {
                return false;
            }

            if (_activeDevice.IsConnected)
            {
                return true;
            }

            try
            {
                State = AccessItState.Connecting;

                var result = await _activeDevice.ConnectAsync();
                // A false result without an exception also resets State, which was set to
                // Connecting above.
                if (result == false)
                {
                    State = AccessItState.Disconnected;
                }

                return result;
            }
            catch (AccessItBluetoothLeUnavailbleException)
            {
                Delegate?.Notify(AccessItNotification.BluetoothNotAvailable);
            }
            catch (AccessItConnectionFailureException ex)
            {
                _logger?.LogError(ex, "Failed to connect to AccessIt device");
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to connect to AccessIt device for generic exception");
            }
            finally
            {
                // Every connect attempt, whether it succeeds or fails, clears the query throttle
                // so the next query can show UI immediately.
                _lastQueryForDeviceTime = null;
            }

            State = AccessItState.Disconnected;

            return false;
        }

        private async Task<bool> TryDisconnectLockedAsync()
        {
            if (_activeDevice == null)
            {
                return true;
            }

            // Handlers are removed before DisconnectAsync, so the IsConnected change during the
            // disconnect does not reach OnAccessItDeviceConnectionStatusChanged. No
            // DeviceDisconnected notification comes from here.
            _activeDevice.HostDeviceKeyboardLedChanged -= OnAccessItDeviceKeyboardLedChanged;
            _activeDevice.PropertyChanged -= OnAccessItDevicePropertyChanged;

            try
            {
                if (_activeDevice.IsConnected)
                {
                    State = AccessItState.Disconnecting;
                    await _activeDevice.DisconnectAsync();
                }
            }
            catch (AccessItDisconnectFailureException fEx)
            {
                _logger?.LogError(fEx, "Failed to disconnect from AccessIt device");
            }

            _activeDevice?.Dispose();
            _activeDevice = null;
            // This is assigned to the field rather than the property, so no PropertyChanged is
            // raised for KeyboardLed.
            _keyboardLed = KeyboardLed.None;
            State = AccessItState.Disconnected;
            DeviceName = null;

            return true;
        }

        // MUST BE CALLED IN THE LOCKED CONTEXT, BECAUSE THIS MAKES BLOCKING CALLS
        private async Task<bool> EnsureDeviceReadyLockedAsync()
        {
            // The preferred device is loaded lazily on the first send after start-up or after a
            // disconnect.
            if (_activeDevice == null && !string.IsNullOrEmpty(_propertyStore.PreferredAccessItDeviceId))
            {
                await SetActiveDeviceLockedAsync(_propertyStore.PreferredAccessItDeviceId);
            }

            // assume the preferred device is the most cummon case and try to connect to that
            // unless the preferred device changes, this will be the best performance option
            if (_activeDevice != null)
            {
                var result = _activeDevice.IsConnected;
                if (!result)
                {
                    result = await TryConnectLockedAsync();
                }
                if (result)
                {
                    return true;
                }

                _logger?.LogInformation("Attempting to connect to known device was unsuccessful");

                // since this isn't null, it isn't connected, so disconnect to reset resources
                // the scanner doesn't work without disconnecting first
                await TryDisconnectLockedAsync();
            }


            // watch out for reentrancy into this method as QueryForAccessItDevice()
            // needs to wait for UI, releasing the thread lock.
            var device = await QueryForAccessItDevice();
            if (!SetActiveDeviceLocked(device))
            {
                return false;
            }

            // This is the entry point to trying to connect to a device after the app boots up. After the PreferredAccessItDeviceId
            // is known to be invalid, this is called
            // This is the only place we should hit this path
            UpdatePropertyStore(() => _propertyStore.PreferredAccessItDeviceId = _activeDevice.Identifier);

            return await TryConnectLockedAsync();
        }

        // MUST BE CALLED IN THE LOCKED CONTEXT, BECAUSE THIS MAKES BLOCKING CALLS
        private async Task<IAccessItDevice> QueryForAccessItDevice()
        {
            try
            {
                // The scanner is created once and reused. No scanner or no Delegate means no query
                // can be shown.
                if (_deviceScanner == null)
                {
                    _deviceScanner = await _deviceFactory.FactoryDeviceScannerAsync();
                }
                if (_deviceScanner == null)
                {
                    return null;
                }
                if (Delegate == null)
                {
                    return null;
                }

                // throttle requests too quickly for a device, potentially overwhemling the system
                if (_lastQueryForDeviceTime != null && 
                    DateTime.Now - _lastQueryForDeviceTime < TimeBetweenDeviceQueries) return null;
                    

                // While this flag is set, TryConnectDevice and suspend/resign-active return at
                // once. This keeps them from disconnecting or re-querying while the user is
                // choosing a device.
                _waitingForDevice = true;
                try
                {
                    var device = await Delegate.QueryForDevice(_deviceScanner);
                    _lastQueryForDeviceTime = DateTime.Now;
                    return device;
                }
                finally
                {
                    _waitingForDevice = false;
                }
            }
            catch (AccessItBluetoothLeUnavailbleException)
            {
                Delegate?.Notify(AccessItNotification.BluetoothNotAvailable);

                return null;
            }
        }
        #endregion

        #region - Device Sending Implementation -
        private Task<bool> TrySendEventAsync(AccessItEvent aEvent, bool waitForResponse, int millisecondsDelay = 0)
        {
            return DoLockedOperation((cancellationToken) => TrySendEventLockedAsync(aEvent, waitForResponse, millisecondsDelay, cancellationToken));
        }

        private async Task<bool> TrySendEventLockedAsync(AccessItEvent aEvent, bool waitForResponse, int millisecondsDelay, CancellationToken cancellationToken)
        {
            if (!await EnsureDeviceReadyLockedAsync()) return false;

            try
            {
                try
                {
                    // Transmitting is a flag combined with the connection state. It is removed in
                    // the finally block even on failure or when a disconnect changed State
                    // meanwhile.
                    State = State | AccessItState.Transmitting;
                    await _activeDevice.SendEventAsync(aEvent, waitForResponse);
                    await TryDelayLockedAsync(millisecondsDelay, cancellationToken);
                }
                catch (AccessItBluetoothLeUnavailbleException)
                {
                    Delegate?.Notify(AccessItNotification.BluetoothNotAvailable);

                    return false;
                }
                catch (AccessItConnectionFailureException connEx)
                {
                    // an exception has occured with the driver, we should not try to use this device going foward
                    _logger?.LogWarning(connEx, "Failed to send AccessIt event due to connection failure");

                    return false;
                }
                catch (AccessItEventFailedToSendException failureEx) when (failureEx.Reason == EventFailedReason.UnableToConnect)
                {
                    // an exception thrown because the device could not be reached, meaning it was not available correctly (e.g., was disconnected)
                    // we should not try to send events to this device unless the user intervenes

                    _logger?.LogWarning("Failed to send AccessIt event because the device could not be reached");

                    // After an unreachable device is dropped, the next send goes through
                    // EnsureDeviceReadyLockedAsync again, which may ask the user to pick a device.
                    await TryDisconnectLockedAsync();

                    return false;
                }
                catch (AccessItEventFailedToSendException failureEx)
                {
                    // generic exception for another sending failure
                    _logger?.LogWarning(failureEx, "Failed to send AccessIt event");

                    return false;
                }
                catch (Exception ex)
                {
                    // this is most likely the bluetooth driver throwing errors on bluetooth timeout
                    // just log the error for informational purposes
                    _logger?.LogWarning(ex, "Failed to send AccessIt event");

                    return false;
                }
            }
            finally
            {
                State = State & ~AccessItState.Transmitting;
            }

            return true;
        }

        private async Task TryDelayLockedAsync(int millisecondsDelay, CancellationToken cancellationToken)
        {
            if (millisecondsDelay > 0)
            {
                try
                {
                    // A cancelled delay is cut short without an error, and the caller still
                    // reports success.
                    await Task.Delay(millisecondsDelay, cancellationToken);
                }
                catch (TaskCanceledException) {} // intentioanlly ignore and proceed
            }
        }

        private Task<T> DoLockedOperation<T>(Func<CancellationToken, Task<T>> op)
        {   
            // One token source is shared by every locked operation until Stop(Text),
            // TryConnectDevice or suspend cancels it and sets it to null. The next operation then
            // gets a fresh source.
            if (_deviceLockCts == null)
            {
                _deviceLockCts = new CancellationTokenSource();
            }

            return _deviceLock.DoLockedOperation(op, _deviceLockCts.Token);
        }
        #endregion

        #region - Private Setters -
        private void UpdatePropertyStore(Action op)
        {
            _updatingPropertyStore = true;
            op?.Invoke();
            _updatingPropertyStore = false;
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, using the calling
        /// property's name.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = default(string))
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;

            field = value;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region - Private Properties / Fields / Consts -

        /// <summary>
        /// This is the minimum gap between two device queries shown to the user.
        /// </summary>
        private static TimeSpan TimeBetweenDeviceQueries { get; } = TimeSpan.FromMilliseconds(750);
        private readonly ILogger _logger;

        private readonly IApplicationEventService _appEventService;
        private readonly IAccessItDeviceFactory _deviceFactory;
        private readonly SemaphoreSlim _deviceLock;
        private readonly IAccessItPropertyStore _propertyStore;

        private IAccessItDevice _activeDevice;
        private CancellationTokenSource _deviceLockCts;
        private string _deviceName;
        private IAccessItDeviceScanner _deviceScanner;
        private KeyboardLed _keyboardLed;
        private DateTime? _lastQueryForDeviceTime;
        private AccessItState _state;
        private bool _updatingPropertyStore = false;
        private bool _waitingForDevice;

        // accesscode events, ordered in index of increasing numerical value
        static readonly KeyboardEvent[] _numKeys = new[] {
            KeyboardEvent.Keypad_0,
            KeyboardEvent.Keypad_1,
            KeyboardEvent.Keypad_2,
            KeyboardEvent.Keypad_3,
            KeyboardEvent.Keypad_4,
            KeyboardEvent.Keypad_5,
            KeyboardEvent.Keypad_6,
            KeyboardEvent.Keypad_7,
            KeyboardEvent.Keypad_8,
            KeyboardEvent.Keypad_9,
        };

        #endregion
    }
}
