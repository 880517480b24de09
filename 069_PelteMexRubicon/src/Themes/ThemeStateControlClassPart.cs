namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The parts of a state control (check box, radio button), by part index.
	/// </summary>
	public enum ThemeStateControlClassPart
	{
		Background,
		AtlasStateCheckFrame,
		AtlasStateCheck,
		AtlasStateRadioFrame,
		AtlasStateRadio
	}
}
