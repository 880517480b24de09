using System;
using Briteza.Tts.ElevenLabs.Internal.Models.User;

namespace Briteza.Tts.ElevenLabs;

/// <summary>
/// User information for ElevenLabs.
/// </summary>
internal sealed class ElevenLabsUserInfo : IElevenLabsUserInfo
{
    /// <summary>
    /// Kept so the subscription tier is read from the same data on each access.
    /// </summary>
    private UserData _userData;

    /// <summary>
    /// Initializes a new instance of the <see cref="ElevenLabsUserInfo" /> class.
    /// </summary>
    /// <param name="userData">ElevenLabs user data.</param>
    public ElevenLabsUserInfo(UserData userData)
    {
        _userData = userData;

        Name = _userData.FirstName;
        // The limit and count are the subscription's character figures, shown here as tokens.
        TokenLimit = _userData.Subscription.CharacterLimit;
        TokenCount = _userData.Subscription.CharacterCount;
        // Null when the account reports no reset time. Otherwise the value is Unix seconds, so
        // 3600 means one hour after the Unix epoch.
        TokenRefreshTimestamp = _userData.Subscription.NextCharacterCountResetUnix is null ? null : DateTimeOffset.FromUnixTimeSeconds(_userData.Subscription.NextCharacterCountResetUnix!.Value);
    }

    /// <inheritdoc/>
    public string Name { get; }

    /// <inheritdoc/>
    public int TokenLimit { get; }

    /// <inheritdoc/>
    public int TokenCount { get; }

    /// <inheritdoc/>
    public DateTimeOffset? TokenRefreshTimestamp { get; }

    public string SubscriptionTier => _userData.Subscription.Tier;
}
