using System.Drawing;

namespace PelteMex.Themes
{
	/// <summary>
	/// A colour as a theme property or an atom keeps it. CurVal is the colour it stands for now;
	/// a reference made without a colour stands for none (Color.Empty).
	/// </summary>
	public class ThemeColorRef
	{
		public ThemeColorRef()
		{
		}

		public ThemeColorRef(Color color)
		{
			CurVal = color;
		}

		public Color CurVal { get; }
	}
}
