using System.Drawing;

namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// A scroll bar subclass, drawn as a light grey track with no border (plainest form of the
	/// Windows look).
	/// </summary>
	public class ThemedScrollBar : ThemeSubClass
	{
		public ThemedScrollBar(ThemeClass themeClass, string name, ThemeSubClassId id)
			: base(themeClass, name, id)
		{
			_prop.BgColor = Color.WhiteSmoke;
			_prop.BorderWidth = 0;
		}
	}
}
