using System.Text.Json.Serialization;

namespace Snap.Core.MixPanel.Data;

/// <summary>
/// Mixpanel response data structure.
/// </summary>
internal record MixPanelResponseData
{
	/// <summary>
	/// Mixpanel response status.
	/// </summary>
	[JsonPropertyName("status")]
	public int Status { get; set; }

	/// <summary>
	/// Mixpanel response event error.
	/// </summary>
	[JsonPropertyName("error")]
	public string? Error { get; set; }
}
