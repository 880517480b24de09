/*
 * One language a voice is listed as verified for, with its model, accent, locale and a preview
 * address bound as a Uri.
 */
using System;
using System.Text.Json.Serialization;

namespace Briteza.Tts.ElevenLabs.Internal.Models.Voices
{
  internal sealed class VerifiedLanguageData
  {
    [JsonPropertyName("language")]
    public string Language { get; set; }
    [JsonPropertyName("model_id")]
    public string ModelId { get; set; }
    [JsonPropertyName("accent")]
    public string Accent { get; set; }
    [JsonPropertyName("locale")]
    public string Locale { get; set; }
    [JsonPropertyName("preview_url")]
    public Uri PreviewUrl { get; set; }
  }
}
