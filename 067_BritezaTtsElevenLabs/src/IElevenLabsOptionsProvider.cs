using System;
using Microsoft.Extensions.Options;

namespace Briteza.Tts.ElevenLabs;

/// <summary>
///     Provides consolidated access to ElevenLabs TTS configuration that combines base TtsEngineOptions
///     with ElevenLabs-specific settings. Supports external configuration changes from other systems.
/// </summary>
public interface IElevenLabsOptionsProvider
{
    /// <summary>
    ///     Gets the current consolidated ElevenLabs TTS options.
    /// </summary>
    ElevenLabsOptions Value { get; }

    /// <summary>
    ///     Event raised when configuration options change due to external updates.
    /// </summary>
    event EventHandler<ElevenLabsOptions>? OptionsChanged;
}
