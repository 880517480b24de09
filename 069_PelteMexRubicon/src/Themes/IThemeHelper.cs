using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// Text formatting read from theme properties.
	/// </summary>
	public static class IThemeHelper
	{
		/// <summary>
		/// The font and text colour of prop with props laid over it; what neither sets comes from
		/// TextFormatting.Default. A null prop reads props over the theme's defaults.
		/// </summary>
		public static TextFormatting GetTextFormatting(Theme theme, ThemeProp prop, ThemeProp props)
		{
			ThemeProp cur = (prop ?? new ThemeProp(theme, null)).With(props);
			TextFormatting dflt = TextFormatting.Default;

			AtomFont font = cur.Font ?? dflt.Font;
			return new TextFormatting(font, cur.TextColor.IsEmpty ? dflt.TextColor : cur.TextColor.CurVal);
		}
	}
}
