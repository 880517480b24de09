using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The font and colour a theme draws text in.
	/// </summary>
	public class TextFormatting
	{
		public TextFormatting(AtomFont font, Color textColor)
		{
			Font = font;
			TextColor = textColor;
		}

		public AtomFont Font { get; }
		public Color TextColor { get; }

		/// <summary>
		/// Black 12 point Arial, for text that no theme property formats (plainest default; the
		/// product's own default font is shown nowhere).
		/// </summary>
		public static TextFormatting Default
		{
			get { return new TextFormatting(new AtomFont { Family = "Arial", Size = 12 }, Color.Black); }
		}
	}
}
