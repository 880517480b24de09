using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="PageSetSettingsCategory"/>.
	/// </summary>
	public class PageSetSettingsCategoryValueConverter : MvxEnumValueConverter<PageSetSettingsCategory>
	{
	}
}
