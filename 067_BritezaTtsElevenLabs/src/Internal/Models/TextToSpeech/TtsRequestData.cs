/*
 * Request body for text-to-speech. WhenWritingDefault drops null strings and a null VoiceSettings.
 * The default of bool? is null, so EnableLogging set to false is still written and only null omits
 * it. Text is written even when null.
 */
using System.Text.Json.Serialization;
using Briteza.Tts.ElevenLabs.Internal.Models.Voices;

namespace Briteza.Tts.ElevenLabs.Internal.Models.TextToSpeech
{
  internal sealed class TtsRequestData
  {
    [JsonPropertyName("text")]
    public string Text { get; set; }

    [JsonPropertyName("model_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string ModelId { get; set; }

    [JsonPropertyName("language_code"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string LanguageCode { get; set; }

    [JsonPropertyName("voice_settings"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public VoiceSettingsData VoiceSettings { get; set; }

    [JsonPropertyName("enable_logging"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool? EnableLogging { get; set; }
  }
}
