using Snap.Core.Services;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="WindowsControlMode"/>.
	/// </summary>
	public class WindowsControlModeValueConverter : MvxEnumValueConverter<WindowsControlMode>
	{
	}
}
