using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

namespace Briteza.AccessIt.Windows.Common
{
    /// <summary>
    /// Watches the Bluetooth LE devices Windows sees and lists those whose name contains the
    /// AccessIt identifier. The list changes only on the dispatcher.
    /// </summary>
    internal class WrtAccessItDeviceScanner : IAccessItDeviceScanner
    {
        /// <summary>
        /// Association endpoints of the Bluetooth LE protocol.
        /// </summary>
        private const string BluetoothLeSelector = "System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\"";

        /// <summary>
        /// The device properties a WrtAccessItDevice reads.
        /// </summary>
        internal static readonly string[] RequestedProperties =
        {
            WrtAccessItProperties.IsPresentProperty,
            WrtAccessItProperties.IsConnectableProperty,
            WrtAccessItProperties.DeviceAddressProperty,
            WrtAccessItProperties.SignalStrengthProperty
        };

        private readonly IAccessItLogger _logger;
        private readonly IAccessItMainThreadDispatcher _dispatcher;
        private readonly IBluetoothLeConnectionHelper _connectionHelper;
        private readonly ObservableCollection<IAccessItDevice> _devices = new ObservableCollection<IAccessItDevice>();
        private DeviceWatcher _watcher;

        public WrtAccessItDeviceScanner(IAccessItLogger logger, IAccessItMainThreadDispatcher dispatcher, IBluetoothLeConnectionHelper connectionHelper)
        {
            _logger = logger;
            _dispatcher = dispatcher;
            _connectionHelper = connectionHelper;
            Devices = new ReadOnlyObservableCollection<IAccessItDevice>(_devices);
        }

        public ReadOnlyObservableCollection<IAccessItDevice> Devices { get; }

        /// <summary>
        /// Starts watching with the list emptied, so each start reports the devices it finds
        /// afresh (a device taken from the list before stays with its taker); a scanner already
        /// started is left as it is.
        /// </summary>
        public void Start()
        {
            if (_watcher != null)
            {
                return;
            }

            _ = _dispatcher.RunTaskAsync(() =>
            {
                _devices.Clear();
                return Task.CompletedTask;
            });
            _watcher = DeviceInformation.CreateWatcher(BluetoothLeSelector, RequestedProperties, DeviceInformationKind.AssociationEndpoint);
            _watcher.Added += OnAdded;
            _watcher.Updated += OnUpdated;
            _watcher.Removed += OnRemoved;
            _watcher.Start();
        }

        /// <summary>
        /// Stops watching. The devices found so far stay in the list until the next start.
        /// </summary>
        public void Stop()
        {
            if (_watcher == null)
            {
                return;
            }

            _watcher.Added -= OnAdded;
            _watcher.Updated -= OnUpdated;
            _watcher.Removed -= OnRemoved;
            if (_watcher.Status == DeviceWatcherStatus.Started || _watcher.Status == DeviceWatcherStatus.EnumerationCompleted)
            {
                _watcher.Stop();
            }

            _watcher = null;
        }

        private void OnAdded(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            if (deviceInfo.Name == null || deviceInfo.Name.IndexOf(AccessItBleConstants.AccessItIdentifier, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }

            _ = _dispatcher.RunTaskAsync(() =>
            {
                if (Find(deviceInfo.Id) == null)
                {
                    _devices.Add(new WrtAccessItDevice(deviceInfo, _logger, _dispatcher, _connectionHelper));
                }

                return Task.CompletedTask;
            });
        }

        private void OnUpdated(DeviceWatcher sender, DeviceInformationUpdate update)
        {
            _ = _dispatcher.RunTaskAsync(() =>
            {
                Find(update.Id)?.Update(update);
                return Task.CompletedTask;
            });
        }

        private void OnRemoved(DeviceWatcher sender, DeviceInformationUpdate update)
        {
            _ = _dispatcher.RunTaskAsync(() =>
            {
                var device = Find(update.Id);
                if (device != null)
                {
                    _devices.Remove(device);
                    device.Dispose();
                }

                return Task.CompletedTask;
            });
        }

        private WrtAccessItDevice Find(string id)
        {
            return _devices.OfType<WrtAccessItDevice>().FirstOrDefault(d => d.DeviceInfo.Id == id);
        }
    }
}
