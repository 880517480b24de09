/*
 * Exposes a WinUI Window through a read-only property.
 */
using Microsoft.UI.Xaml;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public interface IWindowRoot
    {
        Window Window { get; }
    }
}
