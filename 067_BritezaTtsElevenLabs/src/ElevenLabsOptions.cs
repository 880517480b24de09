using System.ComponentModel.DataAnnotations;

namespace Briteza.Tts.ElevenLabs;

/// <summary>
/// Options for ElevenLabs.
/// </summary>
public sealed class ElevenLabsOptions
{
    /// <summary>
    /// Api section name in json file.
    /// </summary>
    public const string SectionName = "ElevenLabs";

    /// <summary>
    /// API key to use.
    /// </summary>
    [Required]
    public required string ApiKey { get; set; }

    /// <summary>
    /// ID of sample voice to use for preview.
    /// </summary>
    public string? SampleVoiceId { get; set; } = "JBFqnCBsd6RMkjVDRZzb";

    /// <summary>
    /// Gets or sets the environment to connect to (production or enterprise).
    /// </summary>
    public ElevenLabsEnvironment? Environment { get; set; }

    /// <summary>
    /// Gets or sets the voice settings for ElevenLabs.
    /// </summary>
    public VoiceSettings VoiceSettings { get; set; } = new(0.5, true, 0.75, 0);

    /// <summary>
    /// Gets or sets the the ElevenLabs model to use for TTS.
    /// </summary>
    /// <remarks>
    /// Note: This has to match the model used to create the history items in the dictionary.
    /// This version of the SDK was built using 'eleven_multilingual_v2'
    /// </remarks>
    public string? TtsModel { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether zero retention mode should be enabled.
    /// The mode can only be enabled for Enterprise customers (https://elevenlabs.io/enterprise#contact-us).
    /// </summary>
    public bool? ZeroRetentionMode { get; set; }
}
