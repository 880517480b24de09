/*
 * Read-only accessory record named AccessorySerialNumber and AccessoryType in JSON; Json.NET
 * builds it through the marked constructor because the properties have no setters.
 */
namespace Snap.Core.Services
{
    using Newtonsoft.Json;

    public class HardwareAccessoryInfo
    {
        [JsonConstructor]
        public HardwareAccessoryInfo(string serialNumber, string type)
        {
            SerialNumber = serialNumber;
            Type = type;
        }

        [JsonProperty("AccessorySerialNumber")]
        public string SerialNumber { get; }

        [JsonProperty("AccessoryType")]
        public string Type { get; }
    }
}
