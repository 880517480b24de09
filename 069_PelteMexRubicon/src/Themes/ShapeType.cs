namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The outline a theme property's background and border are drawn in.
	/// </summary>
	public enum ShapeType
	{
		Rectangle,
		Ellipse
	}
}
