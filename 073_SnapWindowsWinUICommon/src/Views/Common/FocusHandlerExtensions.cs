/*
 * Once loaded, the handler takes programmatic focus, unless its XAML root's focused element is a
 * text control.
 */
using Snap.Windows.WinUI.Common.Common;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace Snap.Windows.WinUI.Common.Views.Common
{
  public static class FocusHandlerExtensions
  {
    public static void OnFocusHandlerLoaded(this IFocusHandler handler, XamlRoot xamlRoot)
    {
      var focusedElement = FocusManager.GetFocusedElement(xamlRoot) as UIElement;
      if (focusedElement == null || !focusedElement.IsTextControl())
        handler.HandleFocus(FocusState.Programmatic);
    }
  }
}
