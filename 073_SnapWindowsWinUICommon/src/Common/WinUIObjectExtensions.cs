/*
 * Ties a WinRT object, such as a picker or dialog, to the window's HWND through
 * InitializeWithWindow; a null window is ignored.
 */
using Microsoft.UI.Xaml;
using WinRT.Interop;
namespace Snap.Windows.WinUI.Common.Common;

public static class WinUiObjectExtensions
{
    public static void InitializeForWindow(this object popup, Window window)
    {
        if (window == null) return;
        var hwnd = WindowNative.GetWindowHandle(window);
        InitializeWithWindow.Initialize(popup, hwnd);
    }
}
