/*
 * Creates a device from an id, or a scanner that finds devices, asynchronously.
 */
using System.Threading.Tasks;
namespace Briteza.AccessIt
{
    public interface IAccessItDeviceFactory
    {
        Task<IAccessItDevice> FactoryDeviceFromIdAsync(string id);
        Task<IAccessItDeviceScanner> FactoryDeviceScannerAsync();
    }
}
