using Snap.Core.ViewModels.Converters;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Exposes the core <see cref="SwitchHotKeyValueConverter"/> to WinUI XAML as a resource.
    /// </summary>
    public class SwitchHotKeyConverter : WinUiNativeValueConverter<SwitchHotKeyValueConverter>
    {
    }
}
