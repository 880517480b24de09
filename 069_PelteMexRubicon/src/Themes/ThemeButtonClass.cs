namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The theme class of buttons.
	/// </summary>
	public class ThemeButtonClass : ThemeClass
	{
		public ThemeButtonClass(Theme theme, ThemeClass baseClass)
			: base(theme, baseClass)
		{
		}
	}
}
