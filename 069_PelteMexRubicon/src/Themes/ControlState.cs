namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The state a themed control is drawn in; on is a checked state control. Normal is the plain
	/// enabled state.
	/// </summary>
	public enum ControlState
	{
		enabled,
		hot,
		pressed,
		disabled,
		on,
		Normal = enabled
	}
}
