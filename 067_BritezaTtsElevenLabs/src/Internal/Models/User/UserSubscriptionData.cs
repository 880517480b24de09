/*
 * Subscription and usage limits of the API account, bound to snake_case JSON names. CharacterCount
 * and CharacterLimit are plain ints and read as 0 when absent. Every other numeric or flag field
 * is nullable and stays null, so code reading them must handle null. Tier, status, currency and
 * the period fields are kept as raw strings with no checking here.
 */
using System.Text.Json.Serialization;

namespace Briteza.Tts.ElevenLabs.Internal.Models.User
{
  internal sealed class UserSubscriptionData
  {
    [JsonPropertyName("tier")] public string Tier { get; set; }

    [JsonPropertyName("character_count")] public int CharacterCount { get; set; }

    [JsonPropertyName("character_limit")] public int CharacterLimit { get; set; }

    [JsonPropertyName("max_character_limit_extension")]
    public int? MaxCharacterLimitExtension
    {
      get;
      set;
    }

    [JsonPropertyName("can_extend_character_limit")]
    public bool? CanExtendCharacterLimit { get; set; }

    [JsonPropertyName("allowed_to_extend_character_limit")]
    public bool? AllowedToExtendCharacterLimit { get; set; }

    /// <summary>
    /// Kept as a nullable long; nothing here converts it to a date.
    /// </summary>
    [JsonPropertyName("next_character_count_reset_unix")]
    public long? NextCharacterCountResetUnix { get; set; }

    /// <summary>
    /// Voice counts and limits are all optional; absent ones stay null rather than 0.
    /// </summary>
    [JsonPropertyName("voice_slots_used")] public int? VoiceSlotsUsed { get; set; }

    [JsonPropertyName("professional_voice_slots_used")]
    public int? ProfessionalVoiceSlotsUsed { get; set; }

    [JsonPropertyName("voice_limit")] public int? VoiceLimit { get; set; }

    [JsonPropertyName("max_voice_add_edits")]
    public int? MaxVoiceAddEdits { get; set; }

    [JsonPropertyName("voice_add_edit_counter")]
    public int? VoiceAddEditCounter { get; set; }

    [JsonPropertyName("professional_voice_limit")]
    public int? ProfessionalVoiceLimit { get; set; }

    [JsonPropertyName("can_extend_voice_limit")]
    public bool? CanExtendVoiceLimit { get; set; }

    [JsonPropertyName("can_use_instant_voice_cloning")]
    public bool? CanUseInstantVoiceCloning { get; set; }

    [JsonPropertyName("can_use_professional_voice_cloning")]
    public bool? CanUseProfessionalVoiceCloning { get; set; }

    [JsonPropertyName("currency")] public string Currency { get; set; }

    [JsonPropertyName("status")] public string Status { get; set; }

    [JsonPropertyName("billing_period")] public string BillingPeriod { get; set; }

    [JsonPropertyName("character_refresh_period")]
    public string CharacterRefreshPeriod { get; set; }
  }
}
