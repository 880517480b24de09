using Snap.Core.Common;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="SwitchHotKey"/>.
	/// </summary>
	public class SwitchHotKeyValueConverter : MvxEnumValueConverter<SwitchHotKey>
	{
	}
}
