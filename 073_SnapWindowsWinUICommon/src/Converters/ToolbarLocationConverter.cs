using Snap.Core.ViewModels.Editor.PageSet;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Exposes the core <see cref="ToolbarLocationValueConverter"/> to WinUI XAML as a resource.
    /// </summary>
    public class ToolbarLocationConverter : WinUiNativeValueConverter<ToolbarLocationValueConverter>
    {
    }
}
