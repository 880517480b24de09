namespace PelteMex.Themes
{
	/// <summary>
	/// What an atom's children are clipped to: Foreground is its client rect, Background its whole
	/// rect, Region the shape its background draws (circle, ellipse, path).
	/// </summary>
	public enum ThemeClipContent
	{
		None,
		Foreground,
		Background,
		Region
	}
}
