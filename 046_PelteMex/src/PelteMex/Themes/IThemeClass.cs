namespace PelteMex.Themes
{
	/// <summary>
	/// A theme's look for one kind of control, as the theme interfaces see it.
	/// </summary>
	public interface IThemeClass
	{
	}
}
