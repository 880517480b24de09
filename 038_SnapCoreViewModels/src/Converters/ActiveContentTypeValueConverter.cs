using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="ActiveContentType"/>.
	/// </summary>
	public class ActiveContentTypeValueConverter : MvxEnumValueConverter<ActiveContentType>
	{
	}
}
