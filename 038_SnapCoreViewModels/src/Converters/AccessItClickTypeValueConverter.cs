namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter that handles conversation of the <see cref="AccessItClickType" /> enum to a resource value.
	/// </summary>
	public class AccessItClickTypeValueConverter : MvxEnumValueConverter<AccessItClickType>
	{
	}
}
