using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="UserSettingsCategory" />.
	/// </summary>
	/// <seealso cref="MvxEnumValueConverter{UserSettingsCategory}"/>
	public class UserSettingsCategoryValueConverter : MvxEnumValueConverter<UserSettingsCategory>
	{
	}
}
