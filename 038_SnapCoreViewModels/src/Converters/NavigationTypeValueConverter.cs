using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="NavigationType"/>.
	/// </summary>
	public class NavigationTypeValueConverter : MvxEnumValueConverter<NavigationType>
	{
	}
}
