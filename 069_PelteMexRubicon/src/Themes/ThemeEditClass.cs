namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The theme class of edit boxes.
	/// </summary>
	public class ThemeEditClass : ThemeClass
	{
		public ThemeEditClass(Theme theme, ThemeClass baseClass)
			: base(theme, baseClass)
		{
		}
	}
}
