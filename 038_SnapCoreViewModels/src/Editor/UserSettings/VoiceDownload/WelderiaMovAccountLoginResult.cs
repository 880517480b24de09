/*
 * Two-state result of a WelderiaMov account login attempt.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public enum WelderiaMovAccountLoginResult
{
    LoggedIn,
    LoggedOut
}
