using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="LinkIndicatorStyle"/>.
	/// </summary>
	public class LinkIndicatorStyleValueConverter : MvxEnumValueConverter<LinkIndicatorStyle>
	{
	}
}
