/*
 * Data from one response the speech callback receives: base64 audio plus alignment data, in both a
 * normalized and a plain form.
 */
namespace Briteza.Tts.ElevenLabs.Internal.Models.TextToSpeech
{
  internal sealed class TtsResponseData
  {
    [System.Text.Json.Serialization.JsonPropertyName("audio_base64")]
    public string Audio { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("normalized_alignment")]
    public AlignmentInfoData NormalizedAlignment { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("alignment")]
    public AlignmentInfoData Alignment { get; set; }
  }
}
