using System;
using System.Threading.Tasks;

namespace Snap.Core.Services.RoyaltyRegistry
{
    /// <summary>
    /// The kind of a royalty.
    /// </summary>
    public enum RoyaltyType
    {
        /// <summary>
        /// Perpetual is zero, so it is the default of an unset field.
        /// </summary>
        Perpetual = 0,
        Subscription = 1
    }

    /// <summary>
    /// Provides the device identifier used for royalty registration.
    /// </summary>
    public interface IRoyaltyDeviceIdProvider
    {
        string LocalDeviceId { get; }
    }

    /// <summary>
    /// Registers royalty-bearing voice usage.
    /// </summary>
    public interface IRoyaltyRegistryService
    {
        /// <summary>
        /// Nullable, as is the expiry date below; callers must handle null before reading either.
        /// </summary>
        RoyaltyType? MicrosoftNeuralVoiceRoyaltyType { get; }

        DateTime? MicrosoftNeuralVoiceRoyaltyExpiryDate { get; }

        Task<bool> RegisterMicrosoftNeuralVoiceUsageAsync(string voiceModelName);
    }
}
