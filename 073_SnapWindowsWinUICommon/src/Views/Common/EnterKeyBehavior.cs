/*
 * Options for how a view reacts to the Enter key.
 */
namespace Snap.Windows.WinUI.Common.Views.Common
{
    public enum EnterKeyBehavior
	{
		Default,

		MoveNext,

		HideOsk,

		None
	}
}
