using Snap.Core.ViewModels.Editor.Button;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Exposes the core <see cref="BorderThicknessTypeValueConverter"/> to WinUI XAML as a resource.
    /// </summary>
    public class BorderThicknessTypeConverter : WinUiNativeValueConverter<BorderThicknessTypeValueConverter>
    {
    }
}
