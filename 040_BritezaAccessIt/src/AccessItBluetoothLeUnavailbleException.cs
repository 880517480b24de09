using System;
namespace Briteza.AccessIt
{
    /// <summary>
    /// Thrown when Bluetooth LE is not available on the host, so no device can be reached.
    /// </summary>
    public class AccessItBluetoothLeUnavailbleException : Exception
    {
        public AccessItBluetoothLeUnavailbleException()
            : base("Bluetooth LE is unavailable")
        {
        }
    }
}
