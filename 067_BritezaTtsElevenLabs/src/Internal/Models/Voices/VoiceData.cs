/*
 * A voice as listed by the API, bound to snake_case JSON names. Category uses
 * VoiceCategoryJsonConverter, so one unrecognized category fails the whole deserialization with
 * JsonException. Settings reuses VoiceSettingsData, the same shape sent in speech requests. Lists,
 * labels, settings and sharing stay null when absent, and IsOwner reads as false.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Briteza.Tts.ElevenLabs.Internal.Models.Voices
{
  internal sealed class VoiceData
  {
    [JsonPropertyName("voice_id")]
    public string VoiceId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    [JsonPropertyName("category")]
    [JsonConverter(typeof(VoiceCategoryJsonConverter))]
    public VoiceCategory Category { get; set; }

    [JsonPropertyName("labels")]
    public Dictionary<string, string> Labels { get; set; }

    [JsonPropertyName("preview_url")]
    public string PreviewUrl { get; set; }

    [JsonPropertyName("available_for_tiers")]
    public List<string> AvailableForTiers { get; set; }

    [JsonPropertyName("settings")]
    public VoiceSettingsData Settings { get; set; }

    [JsonPropertyName("is_owner")]
    public bool IsOwner { get; set; }

    [JsonPropertyName("verified_languages")]
    public List<VerifiedLanguageData> VerifiedLanguages { get; set; }

    [JsonPropertyName("sharing")]
    public SharingData Sharing { get; set; }
  }

}
