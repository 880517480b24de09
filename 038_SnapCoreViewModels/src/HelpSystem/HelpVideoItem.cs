/*
 * Copies an ApplicationUri's address, thumbnail string and title into read-only properties for a
 * help video entry.
 */
using System;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.HelpSystem;

public class HelpVideoItem
{
	public HelpVideoItem(ApplicationUri appUri)
	{
		Uri = appUri.Uri;
		ThumbnailUriString = appUri.ThumbnailUriString;
		Title = appUri.Title;
	}

	public Uri Uri { get; }
	public string ThumbnailUriString { get; }
	public string Title { get; }
}
