namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The theme class of combo boxes.
	/// </summary>
	public class ThemeComboBoxClass : ThemeClass
	{
		public ThemeComboBoxClass(Theme theme, ThemeClass baseClass)
			: base(theme, baseClass)
		{
		}
	}
}
