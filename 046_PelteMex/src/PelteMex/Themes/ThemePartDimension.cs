namespace PelteMex.Themes
{
	/// <summary>
	/// A size a theme part reports; Thickness is the space the part reserves at the control's edge.
	/// </summary>
	public enum ThemePartDimension
	{
		Thickness
	}
}
