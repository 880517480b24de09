using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="PageSetScanGroupType"/>.
	/// </summary>
	public class PageSetScanGroupTypeValueConverter : MvxEnumValueConverter<PageSetScanGroupType>
	{
	}
}
