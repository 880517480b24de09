using Snap.Core.ViewModels.Converters;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Exposes the core <see cref="ScanTypeValueConverter"/> to WinUI XAML as a resource.
    /// </summary>
    public class ScanTypeConverter : WinUiNativeValueConverter<ScanTypeValueConverter>
    {
    }
}
