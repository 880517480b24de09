/*
 * Lists the input methods, from Null (0) to GazeInteraction; IBritezaAtlasSettings.InputMethodType
 * holds one of them.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasInputMethodType
	{
		Null = 0,
		TouchEnter,
		TouchExit,
		Scanning,
		MousePause,
		GazeInteraction,
	}
}
