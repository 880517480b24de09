/*
 * Selects whether restore packages are filtered to users or page sets.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public enum RestorePackageFilter
{
	User,
	PageSet
}
