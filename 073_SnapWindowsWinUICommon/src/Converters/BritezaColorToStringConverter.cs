using Snap.Core.ViewModels.Converters;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Exposes the core <see cref="BritezaColorToStringValueConverter"/> to WinUI XAML as a resource.
    /// </summary>
    public class BritezaColorToStringConverter : WinUiNativeValueConverter<BritezaColorToStringValueConverter>
    {
    }
}
