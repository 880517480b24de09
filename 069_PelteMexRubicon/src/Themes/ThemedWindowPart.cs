namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The parts of a window, by part index.
	/// </summary>
	public enum ThemedWindowPart
	{
		Frame
	}
}
