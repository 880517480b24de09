namespace PelteMex.Themes
{
	/// <summary>
	/// Border line styles. The order matters: the renderers give round caps and joins to
	/// RoundedDotSolid and every style after it, so the plain styles and RoundedSolid come first.
	/// </summary>
	public enum ThemeLineStyle
	{
		Solid,
		DotSolid,
		ShortDashSolid,
		DotDashSolid,
		RoundedSolid,
		RoundedDotSolid,
		RoundedShortDashSolid,
		RoundedDotDashSolid
	}
}
