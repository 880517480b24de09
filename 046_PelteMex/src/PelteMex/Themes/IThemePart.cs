namespace PelteMex.Themes
{
	/// <summary>
	/// One drawn piece of a themed control (frame, check, background, ...).
	/// </summary>
	public interface IThemePart
	{
		int GetDimension(ThemePartDimension dim);
	}
}
