/*
 * Wraps one Bluetooth LE AccessIt device behind async calls to connect, disconnect, read its
 * serial number and firmware version, and send input events, and reports keyboard LED changes the
 * device sends back. Each public operation goes through DoLockedOperation, so only one holds the
 * device lock at a time. Connecting builds a chain of WinRT objects: the device, the device
 * information and communication GATT services, their session and the communication characteristic.
 * Disconnecting tears that chain down in reverse. Operations that need a link first call
 * MaybeConnectLockedAsync, which reuses the live objects when it can and rebuilds them otherwise.
 * Disposal cancels a shared token so that later lock waits fail instead of blocking.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using Windows.Devices.Enumeration;
using Windows.ApplicationModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.Devices;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Storage.Streams;
using Windows.Foundation;
using Windows.UI.Popups;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace Briteza.AccessIt.Windows.Common
{
    /// <summary>
    /// Its property values come from a DeviceInformation record. Its connection state comes from
    /// status events on the device and the GATT session.
    /// </summary>
    internal class WrtAccessItDevice : IAccessItDevice, INotifyPropertyChanged, IDisposable
    {
        private string _identifier;
        private string _displayName;
        private string _address;
        private bool _isConnected;
        private bool _isPresent;
        private bool _isConnectable;
        /// <summary>
        /// Holds the absolute value of the signal strength property, so a reading of -60 is stored
        /// as 60, or 0 when the property is absent.
        /// </summary>
        private int _rssi;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised through the dispatcher and the returned task is not awaited, so
        /// handlers run later on the dispatcher's thread, after the setter has returned.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            _dispatcher.RunTaskAsync(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return Task.FromResult(0);
            });
        }

        /// <summary>
        /// Unlike IsConnected, this setter and the two below raise PropertyChanged on every
        /// assignment, even when the value does not change.
        /// </summary>
        public string Identifier
        {
            get => _identifier;
            private set
            {
                _identifier = value;
                NotifyPropertyChanged(nameof(Identifier));
            }
        }
        public string DisplayName
        {
            get => _displayName;
            private set
            {
                _displayName = value;
                NotifyPropertyChanged(nameof(DisplayName));
            }
        }
        public string Address
        {
            get => _address;
            private set
            {
                _address = value;
                NotifyPropertyChanged(nameof(Address));
            }
        }
        /// <summary>
        /// Only changes raise PropertyChanged, so the repeated SetIsConnected calls from status
        /// events do not flood listeners.
        /// </summary>
        public bool IsConnected 
        {
            get => _isConnected;
            private set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    NotifyPropertyChanged(nameof(IsConnected));
                }
            }
        }
        public DeviceInformation DeviceInfo { get; }

        /// <summary>
        /// Merges a watcher update into the existing DeviceInformation and then rereads the cached
        /// presence, connectability, address and signal values from its property bag.
        /// </summary>
        public void Update(DeviceInformationUpdate update)
        {
            DeviceInfo.Update(update);
            UpdateProps();
            DisplayName = DeviceInfo.Name;
            Identifier = DeviceInfo.Id;
        }

        /// <summary>
        /// A device counts as available if either the present flag or the connectable flag is set.
        /// When a property is missing, UpdateProps leaves its flag false.
        /// </summary>
        public bool IsAvailable()
        {
            if (!_isPresent && !_isConnectable)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A missing or null presence, connectability or signal property falls back to false or 0.
        /// A missing address leaves Address null, because TryGetValue outputs null when the key is
        /// absent.
        /// </summary>
        private void UpdateProps()
        {
            DisplayName = DeviceInfo.Name;
            Identifier = DeviceInfo.Id;

            bool found = false;
            found = DeviceInfo.Properties.TryGetValue(WrtAccessItProperties.IsPresentProperty, out object isPresent);
            _isPresent = found && isPresent != null ? (bool)isPresent : false;

            found = DeviceInfo.Properties.TryGetValue(WrtAccessItProperties.IsConnectableProperty, out object isConnectable);
            _isConnectable = found && isConnectable != null ? (bool)isConnectable : false;

            found = DeviceInfo.Properties.TryGetValue(WrtAccessItProperties.DeviceAddressProperty, out object address);
            Address = (string)address;

            found = DeviceInfo.Properties.TryGetValue(WrtAccessItProperties.SignalStrengthProperty, out object rssi);
            _rssi = found && rssi != null ? Math.Abs((int)rssi) : 0;
        }

        public event EventHandler<KeyboardLed> HostDeviceKeyboardLedChanged;

        /// <summary>
        /// Uncached mode makes every GATT service and characteristic lookup query the device itself
        /// rather than the system's cached attribute table.
        /// </summary>
        private static BluetoothCacheMode BleCacheMode { get; } = BluetoothCacheMode.Uncached;
        /// <summary>
        /// Upper bound in milliseconds for the whole service discovery step in
        /// InitServicesLockedAsync.
        /// </summary>
        private static int ConnectionTimoutDelayInMilliseconds { get; } = 10000;
        /// <summary>
        /// Pause after each message written without response, so a burst of messages is spread out.
        /// For example, three messages add 60 ms.
        /// </summary>
        private static int WriteWithoutResponseDelayTimeInMilliseconds = 20;

        private readonly IAccessItLogger _logger;
        private readonly IAccessItMainThreadDispatcher _dispatcher;
        private readonly IBluetoothLeConnectionHelper _connectionHelper;
        
        /// <summary>
        /// Binary semaphore that serialises every operation touching the GATT objects, including
        /// decoding of incoming notifications.
        /// </summary>
        private readonly SemaphoreSlim _deviceLock;
        /// <summary>
        /// Cancelled once by Dispose. Lock waits and service discovery observe this token, so work
        /// that starts after disposal is abandoned.
        /// </summary>
        private readonly CancellationTokenSource _disposeTcs;

        /// <summary>
        /// Guards writes to IsConnected, which come both from locked operations and from unlocked
        /// status-change callbacks.
        /// </summary>
        private readonly object _isConnectedLock;
        private BluetoothLEDevice _bleDevice;
        private GattDeviceService _communicationService;
        private GattDeviceService _deviceInformationService;
        private GattCharacteristic _communicationCharacteristic;
        private GattSession _gattSession;

        private string _firmwareVersion;
        private string _serialNumber;
        private KeyboardLed _keyboardLeds;

        /// <summary>
        /// Reuses an already opened BluetoothLEDevice, so CreateDeviceLockedAsync skips FromIdAsync
        /// and the access request. UpdateProps runs in the chained constructor before the device is
        /// stored.
        /// </summary>
        public WrtAccessItDevice(BluetoothLEDevice bleDevice, IAccessItLogger logger, IAccessItMainThreadDispatcher dispatcher, IBluetoothLeConnectionHelper connectionHelper)
            : this(bleDevice.DeviceInformation, logger, dispatcher, connectionHelper)
        {
            _bleDevice = bleDevice;
        }

        /// <summary>
        /// Builds an unconnected wrapper from enumeration data. The BluetoothLEDevice is created
        /// lazily on the first connect.
        /// </summary>
        public WrtAccessItDevice(DeviceInformation di, IAccessItLogger logger, IAccessItMainThreadDispatcher dispatcher, IBluetoothLeConnectionHelper connectionHelper)
        {
            _logger = logger;
            _dispatcher = dispatcher;
            _connectionHelper = connectionHelper;
            _deviceLock = new SemaphoreSlim(1, 1);
            _disposeTcs = new CancellationTokenSource();
            _isConnectedLock = new object();

            DeviceInfo = di;
            UpdateProps();
        }

        /// <summary>
        /// The finalizer passes false, and Dispose(bool) does nothing in that case. Disconnecting
        /// only happens through an explicit Dispose.
        /// </summary>
        ~WrtAccessItDevice()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Waits for any running operation to finish and then disconnects. On a second call the
        /// token is already cancelled, so Wait throws at once, the lock is not released, and
        /// nothing is disconnected again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                bool release = true;
                try
                {
                    _deviceLock.Wait(_disposeTcs.Token);
                    DisconnectLocked();
                }
                catch (OperationCanceledException)
                {
                    release = false;

                }
                finally
                {
                    if (release)
                    {
                        _deviceLock.Release();
                    }
                    // Cancelling after the disconnect makes every later DoLockedOperation and
                    // notification handler fail its lock wait instead of touching disposed
                    // objects.
                    _disposeTcs.Cancel();
                }
            }
        }

        /// <summary>
        /// Like the other public operations, this returns default(T), here null, if cancellation is
        /// raised while waiting for the lock or inside the operation.
        /// </summary>
        public Task<string> GetSerialNumberAsync()
        {
            return DoLockedOperation(() => { return GetSerialNumberLockedAsync(); });
        }

        public Task<string> GetFirmwareVersionAsync()
        {
            return DoLockedOperation(() => { return GetFirmwareVersionLockedAsync(); });
        }

        public Task<bool> ConnectAsync()
        {
            return DoLockedOperation(() => { return ConnectLockedAsync(); });
        }

        public Task<bool> DisconnectAsync()
        {
            return DoLockedOperation(() => { return DisconnectLockedAsync(); });
        }

        public Task<bool> SendEventAsync(AccessItEvent aevent, bool waitForResponse)
        {
            return DoLockedOperation(() => { return SendEventLockedAsync(aevent, waitForResponse); });
        }

        /// <summary>
        /// The serial number is only filled in by InitConnectionLockedAsync during a full connect.
        /// The method returns null if the device never reported one.
        /// </summary>
        private async Task<string> GetSerialNumberLockedAsync()
        {
            const string tag = "GetSerialNumberLockedAsync -";
            if (!await MaybeConnectLockedAsync())
            {
                _logger.Error($"{tag} couldn't connect, returning null");
                return null;
            }
            return _serialNumber;
        }

        private async Task<string> GetFirmwareVersionLockedAsync()
        {
            const string tag = "GetFirmwareVersionLockedAsync -";
            if (!await MaybeConnectLockedAsync())
            {
                _logger.Error($"{tag} couldn't connect, returning null");
                return null;
            }
            return _firmwareVersion;
        }

        /// <summary>
        /// Builds the connection in a fixed order, because each step uses objects made by the one
        /// before: device, services, opened services and session, characteristic subscription,
        /// connection state and device information reads, and finally the LED probe. Several steps
        /// report failure by throwing AccessItConnectionFailureException, which passes out to the
        /// caller instead of returning false.
        /// </summary>
        private async Task<bool> ConnectLockedAsync()
        {
            const string tag = "ConnectLockedAsync -";

            if (!await CreateDeviceLockedAsync()) 
            {
                _logger.Error($"{tag} failed to create device");
                return false;
            }

            if (!await InitServicesLockedAsync())
            {
                _logger.Error($"{tag} failed to init services");
                return false;
            }
            
            if (!await OpenServicesLockedAsync())
            {
                _logger.Error($"{tag} failed to open services");
                return false;
            }

            if (!await InitCommunicationCharacteristicLockedAsync())
            {
                _logger.Error($"{tag} failed to init characteristics");
                return false;
            }

            if (!await InitConnectionLockedAsync())
            {
                _logger.Error($"{tag} failed to init connection");
                return false;
            }

            // Only a false result here is tolerated. SendEventLockedAsync reports failures by
            // throwing, and such an exception passes out of this method.
            if (!await InitKeyboardLedLockedAsync())
            {
                _logger.Error($"{tag} failed to get initial keyboardLed state -- continuing with potentially incorrect initial state");
            }

            _logger.Info($"{tag} connected successfully"); 
            return true;
        }

        private Task<bool> DisconnectLockedAsync()
        {
            DisconnectLocked();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Unhooks event handlers before disposing each object, so no callbacks arrive for objects
        /// that have been released. It is idempotent: fields that are already null are skipped, and
        /// it always ends by marking the device disconnected.
        /// </summary>
        private void DisconnectLocked()
        {
            const string tag = "DisconnectLocked -";

            if (_communicationCharacteristic != null)
            {
                _logger.Info($"{tag} unhooking _communicationCharacteristic");
                _communicationCharacteristic.ValueChanged -= OnCommunicationCharacteristicValueChanged;
                _communicationCharacteristic = null;
            }

            if (_gattSession != null)
            {
                _logger.Info($"{tag} disposing _gattSession");
                _gattSession.SessionStatusChanged -= OnGattSessionStatusChanged;
                _gattSession.Dispose();
                _gattSession = null;
            }

            if (_deviceInformationService != null)
            {
                _logger.Info($"{tag} disposing _deviceInformationService");
                _deviceInformationService.Dispose();
                _deviceInformationService = null;
            }

            if (_communicationService != null)
            {
                _logger.Info($"{tag} disposing _communicationService");
                _communicationService.Dispose();
                _communicationService = null;
            }

            if (_bleDevice != null)
            {
                _logger.Info($"{tag} disposing _bleDevice");
                _bleDevice.ConnectionStatusChanged -= OnDeviceConnectionStatusChanged;
                _bleDevice.Dispose();
                _bleDevice = null;
            }

            SetIsConnected(false);
        }

        /// <summary>
        /// Either returns true or throws. When FromIdAsync throws or returns null, or access is not
        /// Allowed, _bleDevice stays null and the ConnectionTimeout exception is raised.
        /// </summary>
        private async Task<bool> CreateDeviceLockedAsync()
        {
            const string tag = "CreateDeviceLockedAsync -";

            if (_bleDevice == null)
            {
                _logger.Info($"{tag} creating ble device from id");
                // Device creation and the access request are run through the main-thread
                // dispatcher. A denied device is disposed there before null is returned.
                _bleDevice = await _dispatcher.RunTaskAsync(async () =>
                {
                    BluetoothLEDevice d = null;
                    try
                    {
                        d = await BluetoothLEDevice.FromIdAsync(DeviceInfo.Id);
                    }
                    catch (Exception)
                    {
                        d = null;
                    }

                    if (d != null)
                    {
                        var access = await d.RequestAccessAsync();
                        if (access != DeviceAccessStatus.Allowed)
                        {
                            _logger.Error($"{tag} access to device has not been allowed");
                            d.Dispose();
                            d = null;
                        }
                    }
                    return d;
                });
            }

            if (_bleDevice == null)
            {
                throw new AccessItConnectionFailureException(ConnectionFailureReason.ConnectionTimeout);
            }

            return true;
        }

        /// <summary>
        /// Both services are fetched in a background task bounded by the ten-second limit. Services
        /// that are already set are kept, which lets a rebuild reuse them. The result is true or an
        /// exception.
        /// </summary>
        private async Task<bool> InitServicesLockedAsync()
        {
            const string tag = "InitServicesLockedAsync -";

            if (_bleDevice == null)
            {
                _logger.Error($"{tag} no device");
                return false;
            }

            Task getServicesTask = Task.Run(async () =>
            {
                if (_deviceInformationService == null)
                {
                    _logger.Info($"{tag} getting _deviceInformationService");
                    // The standard Device Information service supplies the serial number and
                    // firmware strings read later in InitConnectionLockedAsync.
                    var result = await _bleDevice.GetGattServicesForUuidAsync(GattServiceUuids.DeviceInformation, BleCacheMode);

                    if (result.Status != GattCommunicationStatus.Success)
                    {
                        throw new AccessItConnectionFailureException(ConnectionFailureReason.RequiredServiceMissing);
                    }
                    if (result.Services.Count <= 0)
                    {
                        throw new AccessItConnectionFailureException(ConnectionFailureReason.RequiredServiceMissing);
                    }

                    _deviceInformationService = result.Services[0];
                    // After disposal the lookup stops with TaskCanceledException. Through the wait
                    // below, that becomes a ConnectionTimeout failure.
                    if (_disposeTcs.IsCancellationRequested) { throw new TaskCanceledException(); }
                }

                if (_communicationService == null)
                {
                    _logger.Info($"{tag} getting _communicationService");
                    var result = await _bleDevice.GetGattServicesForUuidAsync(AccessItBleConstants.AccessItCommunicationService, BleCacheMode);
                    if (result.Status != GattCommunicationStatus.Success)
                    {
                        throw new AccessItConnectionFailureException(ConnectionFailureReason.RequiredServiceMissing);
                    }
                    if (result.Services.Count <= 0)
                    {
                        throw new AccessItConnectionFailureException(ConnectionFailureReason.RequiredServiceMissing);
                    }

                    _communicationService = result.Services[0];
                    if (_disposeTcs.IsCancellationRequested) { throw new TaskCanceledException(); }
                }

                if (_deviceInformationService == null || _communicationService == null)
                {
                    throw new AccessItConnectionFailureException(ConnectionFailureReason.RequiredServiceMissing);
                }
            }, _disposeTcs.Token);

            try
            {
                // The blocking Wait runs on a pool thread, so only that thread blocks while the
                // caller awaits.
                await Task.Run(() =>
                {
                    try
                    {
                        // A false result means the ten-second limit ran out. A cancelled token
                        // makes Wait throw OperationCanceledException, and a failure inside the
                        // lookup arrives as an AggregateException.
                        if (!getServicesTask.Wait(ConnectionTimoutDelayInMilliseconds, _disposeTcs.Token))
                        {
                            throw new AccessItConnectionFailureException(ConnectionFailureReason.ConnectionTimeout);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw new AccessItConnectionFailureException(ConnectionFailureReason.ConnectionTimeout);
                    }
                    catch (AggregateException ae)
                    {
                        // Unwraps the lookup's own exception. An
                        // AccessItConnectionFailureException keeps its reason, and a
                        // TaskCanceledException is turned into a timeout by the outer catch.
                        throw ae.InnerException;
                    }
                });
            }
            catch (AccessItConnectionFailureException)
            {
                throw;
            }
            catch (TaskCanceledException)
            {
                throw new AccessItConnectionFailureException(ConnectionFailureReason.ConnectionTimeout);
            }

            return true;
        }

        /// <summary>
        /// Open succeeds on Success or AlreadyOpened, so this also works during
        /// TryReconnectLockedAsync on services that are still open. The device information service
        /// is only read, so it is opened read-only, while the communication service is opened for
        /// read and write.
        /// </summary>
        private async Task<bool> OpenServicesLockedAsync()
        {
            const string tag = "OpenServicesLockedAsync -";

            if (_deviceInformationService == null || _communicationService == null)
            {
                return false;
            }

            var status = await _deviceInformationService.OpenAsync(GattSharingMode.SharedReadOnly);
            if (status != GattOpenStatus.Success && status != GattOpenStatus.AlreadyOpened)
            {
                _logger.Error($"{tag} failed to open device information service");
                return false;
            }

            status = await _communicationService.OpenAsync(GattSharingMode.SharedReadAndWrite);
            if (status != GattOpenStatus.Success && status != GattOpenStatus.AlreadyOpened)
            {
                _logger.Error($"{tag} failed to open device information service");
                return false;
            }

            // The session is taken from the communication service. Its status changes feed
            // IsConnected, together with the device's own connection status.
            _gattSession = _communicationService.Session;
            if (_gattSession == null)
            {
                _logger.Error($"{tag} failed to get gattSession");
                return false;
            }

            // Asks Windows to keep the link up while the session is held, rather than letting it
            // drop when idle.
            _gattSession.MaintainConnection = true;
            _gattSession.SessionStatusChanged += OnGattSessionStatusChanged;

            return true;
        }

        /// <summary>
        /// Gets the first communication characteristic and subscribes to its indications and
        /// notifications. A characteristic that supports neither is accepted without any descriptor
        /// write.
        /// </summary>
        private async Task<bool> InitCommunicationCharacteristicLockedAsync()
        {
            const string tag = "InitCommunicationCharacteristicLockedAsync -";

            if (_communicationService == null)
            {
                return false;
            }

            var result = await _communicationService.GetCharacteristicsForUuidAsync(AccessItBleConstants.AccessItCommunicationCharacteristic, BleCacheMode);
            if (result.Status != GattCommunicationStatus.Success)
            {
                throw new AccessItConnectionFailureException(ConnectionFailureReason.CommunicationCharacteristicMisingOrUnavailable);
            }
            if (result.Characteristics.Count <= 0 || result.Characteristics[0] == null)
            {
                throw new AccessItConnectionFailureException(ConnectionFailureReason.CommunicationCharacteristicMisingOrUnavailable);
            }

            _communicationCharacteristic = result.Characteristics[0];
            // Indicate is written first and Notify second, each only if the characteristic
            // supports it. The short-circuit OR skips the Notify write when the Indicate write
            // fails.
            if (!await TryConfigureCharacteristicDescriptor(GattCharacteristicProperties.Indicate, GattClientCharacteristicConfigurationDescriptorValue.Indicate) ||
                !await TryConfigureCharacteristicDescriptor(GattCharacteristicProperties.Notify, GattClientCharacteristicConfigurationDescriptorValue.Notify))
            {
                _logger.Error($"{tag} failed to write characteristic configuration for indicate and notify");
                throw new AccessItConnectionFailureException(ConnectionFailureReason.CommunicationCharacteristicConfigurationFailed);
            }

            // The handler is attached only after the descriptor writes succeed. DisconnectLocked
            // and TryReconnectLockedAsync detach it before dropping the reference.
            _communicationCharacteristic.ValueChanged += OnCommunicationCharacteristicValueChanged;
            return true;

            async Task<bool> TryConfigureCharacteristicDescriptor(GattCharacteristicProperties prop, GattClientCharacteristicConfigurationDescriptorValue value)
            {
                var props = _communicationCharacteristic.CharacteristicProperties;
                if (props.HasFlag(prop))
                {
                    var result = await _communicationCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(value);
                    if (result != GattCommunicationStatus.Success)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Seeds IsConnected from the device's current status before subscribing to changes. That
        /// seed lets the LED probe's own MaybeConnectLockedAsync call return at once when the link
        /// is up.
        /// </summary>
        private async Task<bool> InitConnectionLockedAsync()
        {
            if (_bleDevice == null)
            {
                return false;
            }

            SetIsConnected(_bleDevice.ConnectionStatus == BluetoothConnectionStatus.Connected);
            _bleDevice.ConnectionStatusChanged += OnDeviceConnectionStatusChanged;

            if (_deviceInformationService == null)
            {
                return false;
            }

            {
                // An empty or failed read keeps the previously stored value, so a reconnect never
                // blanks a known serial number or firmware version. Read failures do not fail the
                // connect.
                var sn = await TryReadCharacteristicAsString(_deviceInformationService, GattCharacteristicUuids.SerialNumberString);
                if (!string.IsNullOrEmpty(sn))
                {
                    _serialNumber = sn;
                }
            }

            {
                var fw = await TryReadCharacteristicAsString(_deviceInformationService, GattCharacteristicUuids.FirmwareRevisionString);
                if (!string.IsNullOrEmpty(fw))
                {
                    _firmwareVersion = fw;
                }
            }

            return true;
        }

        private async Task<bool> InitKeyboardLedLockedAsync() 
        {
            // setting ScrollLock twice should effectively send the opposite of the current state 
            // allowing us to decode what the state was set to
            KeyboardEvent ledevent = KeyboardEvent.Stroke + KeyboardEvent.ScrollLock;
            // Both sends wait for a write response, so each toggle reaches the device before the
            // next one starts.
            if (!await SendEventLockedAsync(ledevent, true))
            {
                return false;
            }
            if (!await SendEventLockedAsync(ledevent, true))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks that Bluetooth LE is available, connects if needed, then writes each encoded
        /// message in order with up to five attempts per message. Failures are thrown as typed
        /// exceptions, never returned as false.
        /// </summary>
        private async Task<bool> SendEventLockedAsync(AccessItEvent aevent, bool waitForResponse)
        {
            const string tag = "SendEventLockedAsync -";

            if (!await _connectionHelper.IsBleAvailableAsync())
            {
                throw new AccessItBluetoothLeUnavailbleException();
            }
            
            if (!await MaybeConnectLockedAsync())
            {
                throw new AccessItEventFailedToSendException(aevent, EventFailedReason.UnableToConnect);
            }
            
            if (_communicationCharacteristic == null)
            {
                throw new AccessItEventFailedToSendException(aevent, EventFailedReason.FailedToConnectToCharacteristic);
            }
            
            var messages = AccessItMessage.CreateFromEvent(aevent);
            // A null message list is treated as success with nothing sent.
            if (messages == null)
            {
                // never expect this -- for now, log it and move on
                _logger.Info($"{tag} event did not produce any messages");
                return true;
            }

            try
            {
                foreach (var m in messages)
                {
                    const int _writeAttempts = 5;
                    for (int i = 0; i < _writeAttempts; ++i)
                    {
                        // The message is encoded again on every attempt. A null buffer aborts the
                        // whole event at once and is not retried.
                        var buffer = WrtAccessItProtocol.Encode(m.Data);
                        if (buffer == null)
                        {
                            _logger.Error($"{tag} failed to encode accessit message");
                            throw new AccessItEventFailedToSendException(aevent, EventFailedReason.EncodingRequestFailed);
                        }

                        GattWriteOption option = waitForResponse ? GattWriteOption.WriteWithResponse : GattWriteOption.WriteWithoutResponse ;
                        var result = await _communicationCharacteristic.WriteValueAsync(buffer, option);
                        if (result == GattCommunicationStatus.Success)
                        {
                            break;
                        }
                        else if (result == GattCommunicationStatus.Unreachable)
                        {
                            throw new AccessItEventFailedToSendException(aevent, EventFailedReason.UnableToConnect);
                        }
                        
                        _logger.Error($"{tag} failed to write value {i+1} times");
                        
                        // On the fifth failed attempt (i = 4) the last status is turned into a
                        // reason. For example, a final ProtocolError becomes
                        // EventFailedReason.ProtocolError.
                        if (i >= (_writeAttempts - 1))
                        {
                            throw new AccessItEventFailedToSendException(aevent, StatusToReason(result));
                        }
                    }
                    if (!waitForResponse)
                    {
                        // we can send them very quickly (faster than hardware can process them),
                        // so introduce a delay here
                        await Task.Delay(WriteWithoutResponseDelayTimeInMilliseconds);
                    }
                }
            }
            catch (AccessItEventFailedToSendException)
            {
                throw;
            }
            catch (Exception e)
            {
                _logger.Error($"{tag} exception while sending: {e.Message}");
                throw new AccessItEventFailedToSendException(aevent, EventFailedReason.WriteRequestFailed);
            }
            return true;
        }

        /// <summary>
        /// A fast path returns at once while IsConnected holds. Otherwise it tries a light
        /// reconnect and, if that fails, does a full teardown and a full ConnectLockedAsync.
        /// Exceptions from ConnectLockedAsync pass out of this method.
        /// </summary>
        private async Task<bool> MaybeConnectLockedAsync()
        {
            const string tag = "MaybeConnectLockedAsync -";

            if (IsConnected)
            {
                return true;
            }

            // if we're not connected, we can assume that the disposables have been disposed
            _logger.Info($"{tag} attempting auto-connection");
            
            if (!await TryReconnectLockedAsync())
            {
                _logger.Info($"{tag} reconnect unsuccessfull, attempting new connect");

                bool fail = false;
                // DisconnectLockedAsync always returns true, so this check never stops the fresh
                // connect. Its job is to clear half-built state before ConnectLockedAsync starts.
                fail = !await DisconnectLockedAsync();
                if (!fail)
                {
                    fail = !await ConnectLockedAsync();
                }
                
                if (fail)
                {
                    _logger.Error($"{tag} failed to connect");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The light path keeps the device, the services and an active session, and only reopens
        /// the services and rebuilds the characteristic subscription.
        /// </summary>
        private async Task<bool> TryReconnectLockedAsync()
        {
            const string tag = "TryReconnectLockedAsync -";

            // if we're closed we can't hope to reconnect nothing is available to reconnect with
            if (_bleDevice == null)
            {
                _logger.Info($"{tag} no device");
                return false;
            }

            // if we don't have services then we're definitely not able to reconnect
            if (_deviceInformationService == null || _communicationService == null)
            {
                _logger.Info($"{tag} no services");
                return false;
            }

            // if there's no gatt session, we won't be able to open the services
            // so we're officially in a state of not having anything available to reconnect
            if (_gattSession == null || _gattSession.SessionStatus != GattSessionStatus.Active)
            {
                _logger.Info($"{tag} no session");
                return false;
            }

            // services and session are still good, let's try to open the services
            // if successfull then we have the right components and have reconnected
            if (!await OpenServicesLockedAsync())
            {
                _logger.Info($"{tag} could not open services");
                return false;
            }

            // remove reference to the old characteristics since it would have
            // been lost somehow while the services were closed -- we need new references
            if (_communicationCharacteristic != null)
            {
                _communicationCharacteristic.ValueChanged -= OnCommunicationCharacteristicValueChanged;
                _communicationCharacteristic = null;
            }

            // if we can't init characteristics, then we can't reconnect
            if (!await InitCommunicationCharacteristicLockedAsync())
            {
                _logger.Info($"{tag} could not init characteristics");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on a WinRT callback thread and blocks synchronously for the device lock, so it
        /// waits while a send holds the lock. After disposal the wait throws, and the notification
        /// is dropped.
        /// </summary>
        private void OnCommunicationCharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            bool decoded = false;
            bool release = true;
            try
            {
                _deviceLock.Wait(_disposeTcs.Token);
                decoded = DecodeCommunicationCharacteristicValueLocked(args.CharacteristicValue);
            }
            catch (OperationCanceledException)
            {
                release = false;
            }
            finally
            {
                if (release)
                {
                    _deviceLock.Release();
                }
            }

            // The event is raised after the lock is released, so a handler can call back into the
            // public async methods without deadlocking on the lock.
            if (decoded)
            {
                HostDeviceKeyboardLedChanged?.Invoke(this, _keyboardLeds);
            }
        }

        private void OnDeviceConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            OnConnectionOrSessionStatusChanged("OnDeviceConnectionStatusChanged");
        }

        private void OnGattSessionStatusChanged(GattSession sender, GattSessionStatusChangedEventArgs args)
        {
            OnConnectionOrSessionStatusChanged("OnGattSessionStatusChanged");
        }

        /// <summary>
        /// Connected requires both the device link to be Connected and the session to be Active.
        /// Events that arrive after DisconnectLocked cleared either field are only logged.
        /// </summary>
        private void OnConnectionOrSessionStatusChanged(string tag)
        {
            if (_bleDevice == null || _gattSession == null)
            {
                _logger.Error($"{tag} but _bleDevice(isNull={_bleDevice == null}) or _gattSession(isNull={_gattSession == null}) is null");
                return;
            }
            SetIsConnected(_bleDevice.ConnectionStatus == BluetoothConnectionStatus.Connected &&
                            _gattSession.SessionStatus == GattSessionStatus.Active);
        }

        /// <summary>
        /// Only keyboard output reports with at least one data byte update the LEDs, taken from the
        /// first data byte. Any other decoded message leaves the stored value as it is, so the
        /// method returns true only when the LED byte actually differs from the stored one.
        /// </summary>
        private bool DecodeCommunicationCharacteristicValueLocked(IBuffer data)
        {
            KeyboardLed leds = _keyboardLeds;
            bool didChange = false;

            byte[] decoded = WrtAccessItProtocol.Decode(data);
            if (decoded != null)
            {
                // we only support keyboard now
                if (decoded[WrtAccessItProtocol.DecodedMsgBufIdx_MsgId] == AccessItMessage.MsgId_Kb_OutReport &&
                    decoded[WrtAccessItProtocol.DecodedMsgBufIdx_DataLen] >= 1)
                {
                    leds = (KeyboardLed)decoded[WrtAccessItProtocol.DecodedMsgBufIdx_Data0];
                }
                didChange = (leds != _keyboardLeds);
                _keyboardLeds = leds;
            }
            else
            {
                _logger.Error("OnCommunicationCharacteristicValueChanged - failed to decode message");
            }
            return didChange;
        }

        /// <summary>
        /// All updates go through this lock, so the compare and assign in the IsConnected setter
        /// are not interleaved between a locked operation and a status callback.
        /// </summary>
        private void SetIsConnected(bool value)
        {
            lock (_isConnectedLock)
            {
                IsConnected = value;
            }
        }

        /// <summary>
        /// Waits for the lock using the disposal token and runs the operation while holding it.
        /// Other exceptions from the operation are rethrown after the lock is released.
        /// Cancellation instead yields default(T), which is null or false for the public methods.
        /// </summary>
        private async Task<T> DoLockedOperation<T>(Func<Task<T>> op)
        {
            T result = default;
            bool release = true;
            
            try
            {
                await _deviceLock.WaitAsync(_disposeTcs.Token);
                result = await op();
            }
            catch(OperationCanceledException)
            {
                release = false;
            }
            finally
            {
                if (release)
                {
                    _deviceLock.Release();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the lookup fails, the characteristic is missing or unreadable, or the
        /// read fails. Otherwise the whole value buffer is decoded as a UTF-8 string.
        /// </summary>
        private async static Task<string> TryReadCharacteristicAsString(GattDeviceService service, Guid characteristicUuid)
        {
            var result = await service.GetCharacteristicsForUuidAsync(characteristicUuid, BleCacheMode);
            if (result.Status != GattCommunicationStatus.Success)
            {
                return null;
            }

            if (result.Characteristics.Count <= 0 || result.Characteristics[0] == null)
            {
                return null;
            }

            var characteristic = result.Characteristics[0];
            if (!characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Read))
            {
                return null;
            }

            var readResult = await characteristic.ReadValueAsync();
            if (readResult.Status != GattCommunicationStatus.Success)
            {
                return null;
            }
            
            var buffer = readResult.Value;
            var dataReader = DataReader.FromBuffer(buffer);
            dataReader.ByteOrder = ByteOrder.LittleEndian;
            dataReader.UnicodeEncoding = UnicodeEncoding.Utf8;
            return dataReader.ReadString(buffer.Length);
        }

        /// <summary>
        /// Maps a failed GATT write status to the reason carried by the send exception. Statuses
        /// without their own case map to FailedWithUnknownReason.
        /// </summary>
        private static EventFailedReason StatusToReason(GattCommunicationStatus status)
        {
            if (status == GattCommunicationStatus.Success)
            {
                // Success is never a failure reason. SendEventLockedAsync only calls this after a
                // failed write, so reaching this line means the caller is misused.
                throw new Exception("This a developer exception -- you should not be translating status of success to an EventFailedReason");
            }
            else if (status == GattCommunicationStatus.AccessDenied)
            {
                return EventFailedReason.PermissionDenied;
            }
            else if (status == GattCommunicationStatus.ProtocolError)
            {
                return EventFailedReason.ProtocolError;
            }
            else if (status == GattCommunicationStatus.Unreachable)
            {
                return EventFailedReason.UnableToConnect;
            }
            else
            {
                return EventFailedReason.FailedWithUnknownReason;
            }
        }
    }
}
