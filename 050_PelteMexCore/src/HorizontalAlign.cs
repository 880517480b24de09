namespace PelteMex.Core
{
	public enum HorizontalAlign
	{
		Left,
		Center,
		Right,
		Stretch
	}

	/// <summary>
	/// Unlike HorizontalAlign, the fourth option here is None, not Stretch.
	/// </summary>
	public enum HorizontalJust
	{
		Left,
		Center,
		Right,
		None
	}
}
