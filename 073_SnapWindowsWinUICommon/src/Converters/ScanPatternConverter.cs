using Snap.Core.ViewModels.Converters;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Exposes the core <see cref="ScanPatternValueConverter"/> to WinUI XAML as a resource.
    /// </summary>
    public class ScanPatternConverter : WinUiNativeValueConverter<ScanPatternValueConverter>
    {
    }
}
