/*
 * Reports whether an element is a TextBox, AutoSuggestBox, PasswordBox or RichEditBox. A null
 * element gives false.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Snap.Windows.WinUI.Common.Common
{
    public static class UIElementExtensions
    {
        public static bool IsTextControl(this UIElement element)
        {
            return element is TextBox ||
                   element is AutoSuggestBox ||
                   element is PasswordBox ||
                   element is RichEditBox;
        }
    }
}
