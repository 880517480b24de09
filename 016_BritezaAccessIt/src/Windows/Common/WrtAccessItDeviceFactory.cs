using System.Threading.Tasks;
using Briteza.AccessIt.Windows.Net;
using Windows.Devices.Enumeration;

namespace Briteza.AccessIt.Windows.Common
{
    /// <summary>
    /// Makes AccessIt devices and device scanners over Windows Bluetooth LE. Device work the
    /// devices and scanners dispatch runs through the given dispatcher.
    /// </summary>
    public class WrtAccessItDeviceFactory : IAccessItDeviceFactory
    {
        private readonly IAccessItLogger _logger;
        private readonly IAccessItMainThreadDispatcher _dispatcher;
        private readonly IBluetoothLeConnectionHelper _connectionHelper = new NativeBluetoothLeConnectionHelper();

        public WrtAccessItDeviceFactory(IAccessItLogger logger, IAccessItMainThreadDispatcher dispatcher)
        {
            _logger = logger;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Returns null when Windows knows no Bluetooth LE device with this identifier.
        /// </summary>
        public async Task<IAccessItDevice> FactoryDeviceFromIdAsync(string id)
        {
            var deviceInfo = await DeviceInformation.CreateFromIdAsync(id, WrtAccessItDeviceScanner.RequestedProperties, DeviceInformationKind.AssociationEndpoint);
            if (deviceInfo == null)
            {
                _logger.Error($"FactoryDeviceFromIdAsync - no device with id {id}");
                return null;
            }

            return new WrtAccessItDevice(deviceInfo, _logger, _dispatcher, _connectionHelper);
        }

        public Task<IAccessItDeviceScanner> FactoryDeviceScannerAsync()
        {
            return Task.FromResult<IAccessItDeviceScanner>(new WrtAccessItDeviceScanner(_logger, _dispatcher, _connectionHelper));
        }
    }
}
