using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Snap.Core.Utilities;

namespace Snap.Core.MixPanel;

/// <summary>
/// Record for collecting Mixpanel telemetry data related to the YouTube App.
/// </summary>
/// <param name="OpenTime">This parameter represents the time when the YouTube video player page was opened.</param>
public record MixPanelYoutubeState(DateTime OpenTime);

/// <summary>
/// Functions related to registering Mixpanel telemetry when using the YouTube feature in <see cref="UserControls.AppsUserControl" />.
/// </summary>
public static class MixPanelYoutubeExtensions
{
	/// <summary>
	/// Method to track the event that when the YouTube view is visible to the user.
	/// </summary>
	/// <param name="service">The MixPanel service instance.</param>
	/// <param name="logger">Logger that will be used in case of exceptions.</param>
	/// <param name="currentState">Current state inside of ViewModel, can be null.</param>
	/// <param name="newState">New state from current state or new value via parameter passed.</param>
	public static void TrackYoutubeOpened(this IMixPanelService service, ILogger logger, MixPanelYoutubeState? currentState, out MixPanelYoutubeState newState)
	{
		// An existing state keeps its first open time and suppresses a repeated opened event, so
		// time spent is measured from the first open.
		if (currentState != null)
		{
			newState = currentState;
			return;
		}

		// UTC keeps the later subtraction unaffected by local clock offset changes between open
		// and close.
		newState = new MixPanelYoutubeState(DateTime.UtcNow);

		service.TrackEventAsync(MixPanelEvents.YoutubePlayerOpened, null).FireAndForget(logger);
	}

	/// <summary>
	/// Method to track the event of how long the YouTube feature has been used/shown to the user.
	/// </summary>
	/// <param name="service">The MixPanel service instance.</param>
	/// <param name="logger">Logger that will be used in case of exceptions.</param>
	/// <param name="state">Current state having Youtube feature opened time.</param>
	public static void TrackYoutubeTimeSpent(this IMixPanelService service, ILogger logger, MixPanelYoutubeState state)
	{
		if (state == null)
		{
			return;
		}

		// Sent as fractional minutes, e.g. 90 seconds gives 1.5.
		TimeSpan timeSpent = DateTime.UtcNow - state.OpenTime;

		Dictionary<string, object?> properties = new()
		{
			{
				"minutes", timeSpent.TotalMinutes
			}
		};

		service.TrackEventAsync(MixPanelEvents.YoutubePlayerTimeSpent, properties).FireAndForget(logger);
	}
}
