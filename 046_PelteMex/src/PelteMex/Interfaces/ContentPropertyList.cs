namespace PelteMex.Interfaces
{
	/// <summary>
	/// The property/value metadata of a project (its RootProject.Properties), copied into the
	/// project cache.
	/// </summary>
	public class ContentPropertyList
	{
	}
}
