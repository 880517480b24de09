using Snap.Core.ViewModels.Editor.Common.Command.IR;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Exposes the core <see cref="IrDeviceTypeValueConverter"/> to WinUI XAML as a resource.
    /// </summary>
    public class IrDeviceTypeConverter : WinUiNativeValueConverter<IrDeviceTypeValueConverter>
    {
    }
}
