using Snap.Core.ViewModels.Editor.Button.Content;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Exposes the core <see cref="InflectionTargetValueConverter"/> to WinUI XAML as a resource.
    /// </summary>
    public class InflectionModeConverter : WinUiNativeValueConverter<InflectionTargetValueConverter>
    {
    }
}
