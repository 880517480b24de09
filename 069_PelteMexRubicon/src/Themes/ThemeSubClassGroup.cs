namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// The group a theme subclass is registered in within its class.
	/// </summary>
	public enum ThemeSubClassGroup
	{
		SubClass
	}
}
