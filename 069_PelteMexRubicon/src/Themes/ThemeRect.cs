namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// Which rect of a themed control to get: Background is its whole rect, Client the rect inside
	/// its border.
	/// </summary>
	public enum ThemeRect
	{
		Background,
		Client
	}
}
