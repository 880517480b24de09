using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Snap.Core.MixPanel.Data;

/// <summary>
/// Mixpanel event request data structure
/// </summary>
internal record MixPanelEventData
{
	/// <summary>
	/// Mixpanel event name.
	/// </summary>
	[JsonPropertyName("event")]
	public string? Event { get; set; }

	/// <summary>
	/// Additional information/data for event.
	/// </summary>
	[JsonPropertyName("properties")]
	public Dictionary<string, object?>? Properties { get; set; }
}
