namespace Briteza.AccessIt.Windows.Common
{
    /// <summary>
    /// Names of the Windows device-information properties read from an AccessIt device.
    /// </summary>
    internal static class WrtAccessItProperties
    {
        public const string IsPresentProperty = "System.Devices.Aep.IsPresent";
        public const string IsConnectableProperty = "System.Devices.Aep.Bluetooth.Le.IsConnectable";
        public const string DeviceAddressProperty = "System.Devices.Aep.DeviceAddress";
        public const string SignalStrengthProperty = "System.Devices.Aep.SignalStrength";
    }
}
