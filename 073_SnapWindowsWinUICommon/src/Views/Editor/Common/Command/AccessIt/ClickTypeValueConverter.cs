/*
 * Exposes AccessItClickTypeValueConverter to WinUI XAML by closing the generic
 * WinUiNativeValueConverter base over it.
 */
using global::Snap.Core.ViewModels.Converters;
using global::Snap.Windows.WinUI.Common.Converters;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt
{
    public class ClickTypeValueConverter:WinUiNativeValueConverter<AccessItClickTypeValueConverter>
    {
    }
}
