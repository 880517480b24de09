namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The theme class of windows.
	/// </summary>
	public class ThemeWindowClass : ThemeClass
	{
		public ThemeWindowClass(Theme theme, ThemeClass baseClass)
			: base(theme, baseClass)
		{
		}
	}
}
