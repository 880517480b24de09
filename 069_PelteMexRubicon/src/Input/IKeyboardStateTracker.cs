using PelteMex.AtlasCore.Base.Utilities;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Keeps the modifier keys of the latest input event.
	/// </summary>
	public interface IKeyboardStateTracker
	{
		void Update(KeyStateEvent keyboardEvent);
		Keys ModifierKeys { get; }
	}
}
