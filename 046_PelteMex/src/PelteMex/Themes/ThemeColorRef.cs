using System.Drawing;

namespace PelteMex.Themes
{
	/// <summary>
	/// A colour as a theme property or an atom keeps it. CurVal is the colour it stands for now;
	/// a reference made without a colour is empty: it stands for none (Color.Empty) and nothing is
	/// drawn with it.
	/// </summary>
	public class ThemeColorRef
	{
		public ThemeColorRef()
		{
		}

		public ThemeColorRef(Color color)
		{
			CurVal = color;
			IsEmpty = false;
		}

		public Color CurVal { get; }

		public bool IsEmpty { get; } = true;

		public static implicit operator ThemeColorRef(Color color)
		{
			return new ThemeColorRef(color);
		}
	}
}
