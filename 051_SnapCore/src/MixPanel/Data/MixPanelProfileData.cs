using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Snap.Core.MixPanel.Data;

/// <summary>
/// Mixpanel envelope to More-details about a specific user (profile).
/// src: https://docs.mixpanel.com/docs/tracking-methods/identifying-users#updating-user-profiles-and-properties
/// </summary>
internal sealed record MixPanelProfileData
{
	/// <summary>
	/// Token for authentication.
	/// </summary>
	[JsonPropertyName("$token")]
	public string? Token { get; set; }

	/// <summary>
	/// User Id.
	/// </summary>
	[JsonPropertyName("$distinct_id")]
	public string? DistinctId { get; set; }

	/// <summary>
	/// Additional information/data to be set.
	/// </summary>
	[JsonPropertyName("$set")]
	public Dictionary<string, object?>? Properties { get; set; }
}
