using System;
using JetBrains.Annotations;

namespace Briteza.Tts.ElevenLabs;

/// <summary>
///     Represents information about the current user account.
/// </summary>
[PublicAPI]
public interface IElevenLabsUserInfo
{
    /// <summary>
    ///     Gets the account name or email address of the user.
    /// </summary>
    string Name { get; }

    /// <summary>
    ///     Gets the character usage limit for the current billing period.
    /// </summary>
    int TokenLimit { get; }

    /// <summary>
    ///     Gets the current character usage count for the billing period.
    /// </summary>
    int TokenCount { get; }

    /// <summary>
    ///     Gets the date and time when the character usage counter will reset.
    /// </summary>
    DateTimeOffset? TokenRefreshTimestamp { get; }

    /// <summary>
    ///     Gets the subscription tier type (e.g., "free", "starter", "creator", "indie", "pro").
    /// </summary>
    string SubscriptionTier { get; }
}
