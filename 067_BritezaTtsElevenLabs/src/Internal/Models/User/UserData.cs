/*
 * Account details of the API user, bound to snake_case JSON names, with the subscription nested as
 * UserSubscriptionData. When the JSON leaves them out, non-nullable flags such as
 * IsOnboardingCompleted read as false and CreatedAtUnix reads as 0. The bool? fields stay null
 * instead, so a missing value can be told apart from false.
 */
using System.Text.Json.Serialization;

namespace Briteza.Tts.ElevenLabs.Internal.Models.User
{
  internal sealed class UserData
  {
    [JsonPropertyName("user_id")] public string UserId { get; set; }

    [JsonPropertyName("subscription")] public UserSubscriptionData Subscription { get; set; }

    [JsonPropertyName("is_onboarding_completed")]
    public bool IsOnboardingCompleted { get; set; }

    [JsonPropertyName("is_onboarding_checklist_completed")]
    public bool IsOnboardingChecklistCompleted { get; set; }

    [JsonPropertyName("created_at")] public long CreatedAtUnix { get; set; }

    [JsonPropertyName("is_new_user")] public bool? IsNewUser { get; set; }

    [JsonPropertyName("can_use_delayed_payment_methods")]
    public bool? CanUseDelayedPaymentMethods
    {
      get;
      set;
    }

    [JsonPropertyName("xi_api_key")] public string XiApiKey { get; set; }

    [JsonPropertyName("first_name")] public string FirstName { get; set; }

    [JsonPropertyName("is_api_key_hashed")]
    public bool? IsApiKeyHashed { get; set; }

    [JsonPropertyName("xi_api_key_preview")]
    public string XiApiKeyPreview { get; set; }

    [JsonPropertyName("referral_link_code")]
    public string ReferralLinkCode { get; set; }

    [JsonPropertyName("partnerstack_partner_default_link")]
    public string PartnerStackPartnerDefaultLink
    {
      get;
      set;
    }
  }
}
