/*
 * Sharing details of a voice. Category goes through VoiceCategoryJsonConverter, so an unknown
 * category string makes deserialization throw JsonException. Labels is a free string-to-string
 * map.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Briteza.Tts.ElevenLabs.Internal.Models.Voices
{
  internal sealed class SharingData
  {
    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("category")]
    [JsonConverter(typeof(VoiceCategoryJsonConverter))]
    public VoiceCategory Category { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("labels")]
    public Dictionary<string, string> Labels { get; set; }
  }
}
