namespace PelteMex.Core
{
	/// <summary>
	/// Where text or an image sits across its box.
	/// </summary>
	public enum HorizontalJust
	{
		Left,
		Center,
		Right
	}
}
