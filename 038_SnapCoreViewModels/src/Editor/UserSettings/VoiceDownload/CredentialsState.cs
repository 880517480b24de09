/*
 * Holds the result of a credentials check: the credentials, their status and an error message.
 */
using Snap.Services.TobiiCloud;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public class CredentialsState
{
	public Credentials? Credentials { get; set; }

	public CredentialsStatus Status { get; set; }

	public string? ErrorMessage { get; set; }
}
