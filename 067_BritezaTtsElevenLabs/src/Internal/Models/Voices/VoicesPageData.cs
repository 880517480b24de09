/*
 * One page of a voice listing: the voices plus the paging fields HasMore, TotalCount and
 * NextPageToken, bound from snake_case JSON. Voices stays null if absent.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Briteza.Tts.ElevenLabs.Internal.Models.Voices
{
  internal sealed class VoicesPageData
  {
    [JsonPropertyName("voices")]
    public List<VoiceData> Voices { get; set; }

    [JsonPropertyName("has_more")]
    public bool HasMore { get; set; }

    [JsonPropertyName("total_count")]
    public int TotalCount { get; set; }

    [JsonPropertyName("next_page_token")]
    public string NextPageToken { get; set; }
  }
}
