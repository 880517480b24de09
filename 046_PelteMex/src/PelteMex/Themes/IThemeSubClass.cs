namespace PelteMex.Themes
{
	/// <summary>
	/// One named look within a theme class, drawn with its own parts.
	/// </summary>
	public interface IThemeSubClass
	{
		ITheme Theme { get; }
		IThemeClass Class { get; }
		IThemePartCollection Parts { get; }
	}
}
