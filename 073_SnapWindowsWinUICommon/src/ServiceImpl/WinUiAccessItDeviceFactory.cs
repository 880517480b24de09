/*
 * Builds a WinUI main-thread dispatcher around the given DispatcherQueue and hands it, together
 * with the logger, to a WrtAccessItDeviceFactory. That factory then serves both device and scanner
 * requests unchanged. The dispatcher and inner factory are created once and reused for every call.
 */
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Briteza.AccessIt;
using Briteza.AccessIt.Windows.Common;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class WinUiAccessItDeviceFactory : IAccessItDeviceFactory
    {
        private readonly IAccessItLogger _logger;
        private readonly WrtAccessItDeviceFactory _deviceFactory;
        private readonly IAccessItMainThreadDispatcher _dispatcher;

        public WinUiAccessItDeviceFactory(IAccessItLogger accessItLogger, DispatcherQueue dispatcher)
        {
            _logger = accessItLogger;
            _dispatcher = new WinUiAccessItMainThreadDispatcher(dispatcher);
            _deviceFactory = new WrtAccessItDeviceFactory(_logger, _dispatcher);
        }

        public Task<IAccessItDevice> FactoryDeviceFromIdAsync(string id)
        {
            return _deviceFactory.FactoryDeviceFromIdAsync(id);
        }

        public Task<IAccessItDeviceScanner> FactoryDeviceScannerAsync()
        {
            return _deviceFactory.FactoryDeviceScannerAsync();
        }
    }
}
