/*
 * Reports BLE as available only when a default Bluetooth adapter exists and supports Low Energy,
 * and a WMI query finds at least one Plug and Play entity using the BthLEEnum service.
 */
using System;
using System.Management;
using System.Threading.Tasks;
using Briteza.AccessIt.Windows.Common;
using Windows.Devices.Bluetooth;

namespace Briteza.AccessIt.Windows.Net
{
    public class NativeBluetoothLeConnectionHelper : IBluetoothLeConnectionHelper
    {
        public async Task<bool> IsBleAvailableAsync()
        {
            try
            {
                var btAdapter = await BluetoothAdapter.GetDefaultAsync();
                if (btAdapter == null) return false;
                if (btAdapter.IsLowEnergySupported == false) return false;


                //should detect at least 1 device present. i.e. built-in or external adapter
                return new ManagementObjectSearcher(new SelectQuery("SELECT DeviceId FROM Win32_PnPEntity WHERE service='BthLEEnum'")).Get().Count > 0;
            }
            catch (Exception ex)
            {
                // Any exception from the adapter lookup or the WMI query is written to the console
                // and reported as unavailable.
                Console.WriteLine(ex);
                return false;
            }
        }
    }
}
