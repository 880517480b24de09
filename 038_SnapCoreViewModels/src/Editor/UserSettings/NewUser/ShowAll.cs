/*
 * Two-state switch for showing all items; Off is the zero default.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public enum ShowAll
{
	Off,
	On,
}
