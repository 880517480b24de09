/*
 * Request body for the royalty registry events endpoint, serialized to JSON under the kebab-case
 * names given in each attribute.
 */
using System.Text.Json.Serialization;

namespace Briteza.Shared.RoyaltyRegistry.Models.WebClient.Data
{
    internal record RoyaltyRegistryData
    {
        [JsonPropertyName("product")]
        public string Product { get; set; } = null!;
        
        [JsonPropertyName("product-version")]
        public string ProductVersion { get; set; } = null!;
        
        /// <summary>
        /// Optional fields marked WhenWritingNull are left out of the JSON when null instead of
        /// being written as null; the web client sets a product variant only for neural voice
        /// reports.
        /// </summary>
        [JsonPropertyName("product-variant")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? ProductVariant { get; set; }

        [JsonPropertyName("app-bundle")]
        public string AppBundle { get; set; } = null!;

        [JsonPropertyName("app-bundle-version")]
        public string AppBundleVersion { get; set; } = null!;

        [JsonPropertyName("os")]
        public string Os { get; set; } = null!;

        [JsonPropertyName("os-version")]
        public string OsVersion { get; set; } = null!;

        [JsonPropertyName("os-locale")]
        public string OsLocale { get; set; } = null!;
        
        [JsonPropertyName("platform-identifier")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? PlatformIdentifier { get; set; }

        [JsonPropertyName("device-identifier")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? DeviceIdentifier { get; set; }

        [JsonPropertyName("td-hardware-serial-number")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? HardwareSerialNumber { get; set; }

        /// <summary>
        /// Serialized as a string name because EventType carries its own JSON string enum
        /// converter.
        /// </summary>
        [JsonPropertyName("event-type")]
        public EventType EventType { get; set; }
    }
}
