using Snap.Core.ViewModels.Converters;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Exposes the core <see cref="NavigationTypeValueConverter"/> to WinUI XAML as a resource.
    /// </summary>
    public class NavigationTypeConverter : WinUiNativeValueConverter<NavigationTypeValueConverter>
    {
    }
}
