using Microsoft.UI.Xaml.Controls;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Written from its one caller: an empty bar as high as the window's 32-pixel title bar, keeping
    /// a dialog's content clear of it.
    /// </summary>
    public sealed class WindowTitleBar : Grid
    {
        public WindowTitleBar()
        {
            Height = 32;
        }
    }
}
