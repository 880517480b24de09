using System.Drawing;

namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// A combo box subclass, drawn as a white box with a grey border of width 1 (plainest form of
	/// the Windows look).
	/// </summary>
	public class ThemedComboBox : ThemeSubClass
	{
		public ThemedComboBox(ThemeClass themeClass, string name, ThemeSubClassId id)
			: base(themeClass, name, id)
		{
			_prop.BgColor = Color.White;
			_prop.BorderColor = Color.Gray;
			_prop.BorderWidth = 1;
		}
	}
}
