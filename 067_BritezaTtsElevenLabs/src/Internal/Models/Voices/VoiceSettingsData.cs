/*
 * Voice tuning values for a voice or a speech request. Every field is non-nullable, so absent JSON
 * values read as 0 or false. ElevenLabsVoice fills Speed from its Rate.
 */
using System.Text.Json.Serialization;

namespace Briteza.Tts.ElevenLabs.Internal.Models.Voices
{
  internal sealed class VoiceSettingsData
  {
    [JsonPropertyName("stability")]
    public double Stability { get; set; }

    [JsonPropertyName("similarity_boost")]
    public double SimilarityBoost { get; set; }

    [JsonPropertyName("style")]
    public double Style { get; set; }

    [JsonPropertyName("use_speaker_boost")]
    public bool UseSpeakerBoost { get; set; }

    [JsonPropertyName("speed")]
    public double Speed { get; set; }
  }
}
