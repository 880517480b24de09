/*
 * Per-character timing in a speech response, bound from JSON as three arrays: the characters, and
 * their start and end times in seconds.
 */
namespace Briteza.Tts.ElevenLabs.Internal.Models.TextToSpeech
{
  internal sealed class AlignmentInfoData
  {
    [System.Text.Json.Serialization.JsonPropertyName("character_start_times_seconds")]
    public double[] CharacterStartTimes { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("character_end_times_seconds")]
    public double[] CharacterEndTimes { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("characters")]
    public char[] Characters { get; set; }
  }
}
