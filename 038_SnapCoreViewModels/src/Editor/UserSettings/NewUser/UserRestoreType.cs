/*
 * Whether a new user is restored, and from a local or downloaded file.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public enum UserRestoreType
{
    NoRestore,
    LocalFileRestore,
    DownloadedFileRestore,
}
