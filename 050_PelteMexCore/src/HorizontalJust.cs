namespace PelteMex.Core
{
	/// <summary>
	/// Where something narrower than its space is placed across it; the horizontal counterpart of
	/// VerticalJust.
	/// </summary>
	public enum HorizontalJust
	{
		Left,
		Center,
		Right,
		None
	}
}
