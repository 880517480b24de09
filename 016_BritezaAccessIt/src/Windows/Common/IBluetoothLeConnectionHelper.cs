/*
 * Contract for asynchronously checking whether Bluetooth Low Energy can be used on this machine.
 */
using System.Threading.Tasks;

namespace Briteza.AccessIt.Windows.Common
{
    public interface IBluetoothLeConnectionHelper
    {
        Task<bool> IsBleAvailableAsync();
    }
}
