using System;
using System.Text.Json.Serialization;
using Briteza.Shared.RoyaltyRegistry.Models;

namespace Snap.Core.Services.RoyaltyRegistry;

/// <summary>
/// Shape of RoyaltyState.json. Property names are the JSON keys, and the royalty type is stored by
/// enum name, so renaming either stops earlier files from being read back.
/// </summary>
internal sealed class RoyaltyPersistenceData
{
    /// <summary>
    /// Gets or sets the date when the last outgoing report was successfully responded to.
    /// </summary>
    public DateTime? LastSuccessfulMicrosoftNeuralReport { get; set; }

    /// <summary>
    /// Gets the perceived royalty type pertaining to the <see
    /// cref="IRoyaltyRegistryService.MicrosoftNeuralVoiceRoyaltyType" /> property.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public RoyaltyType? MicrosoftNeuralRoyaltyType { get; set; }

    /// <summary>
    /// Gets or sets the hardware serial number in use by the underlying <see
    /// cref="IRoyaltyRegistryProvider" />.
    /// </summary>
    public string? HardwareSerialNumber { get; set; }

    /// <summary>
    /// Gets or sets the Symbolic device identifier in use by the underlying <see
    /// cref="IRoyaltyRegistryProvider" />.
    /// </summary>
    public string? DeviceIdentifier { get; set; }
}
