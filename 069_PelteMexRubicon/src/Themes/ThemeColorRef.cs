using System.Drawing;

namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// A colour a theme property refers to; an empty reference names no colour, so nothing is drawn
	/// with it.
	/// </summary>
	public class ThemeColorRef
	{
		public ThemeColorRef()
		{
		}

		public ThemeColorRef(Color color)
		{
			Color = color;
			IsEmpty = false;
		}

		public Color Color { get; }
		public bool IsEmpty { get; } = true;

		public static implicit operator ThemeColorRef(Color color)
		{
			return new ThemeColorRef(color);
		}
	}
}
