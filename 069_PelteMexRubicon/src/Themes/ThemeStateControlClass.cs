namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The theme class of state controls (check boxes, radio buttons). It makes one part for each
	/// ThemeStateControlClassPart, which its subclasses fall back on.
	/// </summary>
	public class ThemeStateControlClass : ThemeClass
	{
		public ThemeStateControlClass(Theme theme, ThemeClass baseClass)
			: base(theme, baseClass)
		{
			ThemeHelper.AddParts<ThemeStateControlClassPart>(_partList, CreatePart);
		}

		/// <summary>
		/// A plain part named after themeStateControlClassPart, drawn from its own property.
		/// </summary>
		protected virtual ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
		{
			return new ThemePart(this, themeStateControlClassPart.ToString());
		}
	}
}
