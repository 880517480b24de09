namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The theme class of tab controls.
	/// </summary>
	public class ThemeTabControlClass : ThemeClass
	{
		public ThemeTabControlClass(Theme theme, ThemeClass baseClass)
			: base(theme, baseClass)
		{
		}
	}
}
