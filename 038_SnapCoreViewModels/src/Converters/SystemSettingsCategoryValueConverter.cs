using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="SystemSettingsCategory" />.
	/// </summary>
	/// <seealso cref="MvxEnumValueConverter{SystemSettingsCategory}"/>
	public class SystemSettingsCategoryValueConverter : MvxEnumValueConverter<SystemSettingsCategory>
	{
	}
}
