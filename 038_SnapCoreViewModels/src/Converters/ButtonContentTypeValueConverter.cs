using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="ButtonContentType"/>.
	/// </summary>
	public class ButtonContentTypeValueConverter : MvxEnumValueConverter<ButtonContentType>
	{
	}
}
