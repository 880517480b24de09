using System;
using JetBrains.Annotations;

namespace Briteza.Tts.ElevenLabs;

/// <summary>
///     Represents the API permission scopes available for ElevenLabs API key authorization.
/// </summary>
[Flags]
[PublicAPI]
public enum ElevenLabsApiScopes
{
    /// <summary>
    ///     No scopes available (restricted API key or invalid key).
    /// </summary>
    None = 0,

    /// <summary>
    ///     Can access user information and subscription details.
    /// </summary>
    User = 1,

    /// <summary>
    ///     Can list and access voice information.
    /// </summary>
    Voices = 2,

    /// <summary>
    ///     Can perform text-to-speech synthesis operations.
    /// </summary>
    TextToSpeech = 4
}
