using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="AccessMethodHighlightType"/>.
	/// </summary>
	public class AccessMethodHighlightTypeValueConverter : MvxEnumValueConverter<AccessMethodHighlightType>
	{
	}
}
