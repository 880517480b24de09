namespace PelteMex.Themes
{
	/// <summary>
	/// How a theme fill blends its colour into its gradient colour; None fills flat.
	/// </summary>
	public enum ThemeGradient
	{
		None,
		ToTop,
		ToBottom,
		ToLeft,
		ToRight,
		ToTopLeft,
		ToTopRight,
		ToBottomLeft,
		ToBottomRight,
		ToCenterFromTop,
		ToCenterFromBottom,
		ToCenterFromLeft,
		ToCenterFromRight,
		ToEllipseIn,
		ToEllipseOut,
		Glass
	}
}
