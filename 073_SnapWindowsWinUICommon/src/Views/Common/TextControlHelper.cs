using MvvmCross.Commands;
using Snap.Core;
using Snap.Windows.Adapter.Client;
using Snap.Windows.WinUI.Common.Common;
using System.Threading.Tasks;
using Windows.System;
using Windows.UI.ViewManagement;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using WinRT.Interop;

namespace Snap.Windows.WinUI.Common.Views.Common;

/// <summary>
/// Helper methods for text controls
/// </summary>
public static class TextControlHelper
{
    /// <summary>
    /// Enter handling for text controls. A bound command takes priority over enterKeyBehavior. Only
    /// Enter on a text control is handled; other keys and senders are ignored.
    /// </summary>
    public static void HandleEnterKey(object sender, KeyRoutedEventArgs e, IMvxCommand enterCommand = null, EnterKeyBehavior enterKeyBehavior = EnterKeyBehavior.HideOsk)
    {
        // Check if the sender is a Control and the key pressed is the Enter key
        if (sender is not Control control || !control.IsTextControl() || e.Key != VirtualKey.Enter) return;

        var inputPane = GetInputPane(control);
        // First preference is to execute the enter command
        if (enterCommand != null)
        {
            // If the command cannot run, return without hiding the keyboard or moving focus.
            if (!enterCommand.CanExecute()) return;
            enterCommand.Execute();
            inputPane?.TryHide();
            return;
        }

        if (enterKeyBehavior == EnterKeyBehavior.None) return;

        var findNextElementOptions = new FindNextElementOptions
        {
            SearchRoot = control.XamlRoot.Content
        };

        // HideOsk short-circuits the search. Otherwise the search may already have moved focus
        // past non-text elements before the keyboard is hidden or focus moves next.
        if (enterKeyBehavior == EnterKeyBehavior.HideOsk || FindNextFocusableTextControl(control, findNextElementOptions) == null)
        {
            inputPane?.TryHide();
        }
        else
        {
            FocusManager.TryMoveFocus(FocusNavigationDirection.Next, findNextElementOptions);
        }
    }

    /// <summary>
    /// Returns null when no other text control follows. It moves keyboard focus as it walks, even
    /// when it returns null.
    /// </summary>
    public static UIElement FindNextFocusableTextControl(UIElement originalElement, FindNextElementOptions options)
    {
        UIElement currentElement = originalElement;

        while (true)
        {
            // Only true when originalElement itself is null.
            if (currentElement == null) return null;

            var nextElement = FocusManager.FindNextElement(FocusNavigationDirection.Next, options) as UIElement;
            if (nextElement == null) return null;

            // Reaching the original box or one of its children again means the walk wrapped
            // around. Stopping here prevents an endless loop.
            if (nextElement == originalElement || nextElement.IsChildOf((FrameworkElement)originalElement))
                return null;

            if (nextElement.IsTextControl())
                return nextElement;

            // FindNextElement searches from the focused element, so focus is stepped forward to
            // let the next pass look further along.
            if (!FocusManager.TryMoveFocus(FocusNavigationDirection.Next, options)) return null;

            currentElement = nextElement;
        }
    }

    /// <summary>
    /// Force lose focus from LNO2 AutoSuggestBox by disabling and enabling it. This is need on lno2 because it requires two pressed back to go back to numeric pad.
    /// if IsTabStop is set to true, hardware back key and then returns back to us. If we disable it, it moved the focus back to main window. When enabled, it works
    /// like normal.
    /// </summary>
    /// <param name="autoSuggestBox"></param>
    public static void LoseFocusFrom(this AutoSuggestBox autoSuggestBox)
    {
        bool prevIsTabStopValue = autoSuggestBox.IsTabStop;
        // IsTabStop is cleared before the disable/enable toggle and restored after it. The toggle
        // drops focus from the box.
        autoSuggestBox.IsTabStop = false;
        autoSuggestBox.IsEnabled = false;
        autoSuggestBox.IsEnabled = true;
        autoSuggestBox.IsTabStop = prevIsTabStopValue;
    }

    /// <summary>
    /// Retrieves the InputPane instance associated with the window of the given framework element.
    /// </summary>
    /// <param name="element">The framework element to retrieve the InputPane from.</param>
    /// <returns>The InputPane instance associated with the window of the given framework element, or null if the element or its parent window is null.</returns>
    public static InputPane GetInputPane(FrameworkElement element)
    {
        if (element == null)
            return null;

        var window = element.GetParentWindow();

        if (window == null)
            return null;

        // A zero handle yields no InputPane rather than calling the interop.
        var hwnd = WindowNative.GetWindowHandle(window);
        if (hwnd == System.IntPtr.Zero)
            return null;

        return InputPaneInterop.GetForWindow(hwnd);
    }

    public static void TryShowInputPane(this FrameworkElement element)
    {
        GetInputPane(element)?.TryShow();
    }

    /// <summary>
    /// The window is looked up only after the delay, so an element already detached by then shows
    /// no keyboard.
    /// </summary>
    public static async Task TryShowInputPaneAsync(FrameworkElement element, int delayMs = 750)
    {
        // We need to wait for a while to let the sizes of the textboxes resolve. If we do not wait, 
        // the StateTriggers in the SnapTextBoxStyle will not trigger and the textbox will not be 
        // visible with a transparent keyboard
        await Task.Delay(delayMs);

        TryShowInputPane(element);
    }
}
