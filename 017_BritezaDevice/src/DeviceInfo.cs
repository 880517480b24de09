/*
 * Immutable record of the device's platform, system version, maker, model, name and support URL,
 * set once by the constructor and read through get-only properties.
 */
namespace Briteza.Device
{
    public class DeviceInfo
    {
        /// <summary>
        /// Assigns each argument unchecked, so a null string stays null.
        /// </summary>
        public DeviceInfo(OperatingSystem operatingSystem, string systemVersion, string manufacturer, string model, string name, string supportUrl)
        {
            OperatingSystem = operatingSystem;
            SystemVersion = systemVersion;
            Manufacturer = manufacturer;
            Model = model;
            Name = name;
            SupportUrl = supportUrl;
        }

        public OperatingSystem OperatingSystem { get; }
        public string SystemVersion { get; }
        public string Manufacturer { get; }
        public string Model { get; }
        public string Name { get; }
        public string SupportUrl { get; }
    }
}
