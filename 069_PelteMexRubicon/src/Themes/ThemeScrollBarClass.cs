namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The theme class of scroll bars.
	/// </summary>
	public class ThemeScrollBarClass : ThemeClass
	{
		public ThemeScrollBarClass(Theme theme, ThemeClass baseClass)
			: base(theme, baseClass)
		{
		}
	}
}
