namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// A window subclass. It makes the parts CreatePart gives; the parts it does not make come from
	/// its class.
	/// </summary>
	public class ThemedWindow : ThemeSubClass
	{
		public ThemedWindow(ThemeClass themeClass, string name, ThemeSubClassId id)
			: base(themeClass, name, id)
		{
			ThemeHelper.AddParts<ThemedWindowPart>(_partList, CreatePart);
		}

		/// <summary>
		/// Makes no part of its own by default, so the class's part is used.
		/// </summary>
		protected virtual ThemePart CreatePart(ThemedWindowPart part)
		{
			return null;
		}
	}
}
