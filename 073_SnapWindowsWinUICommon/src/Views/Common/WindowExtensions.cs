/*
 * Converts a rectangle in screen pixels to a window's client coordinates in XAML effective pixels.
 * The public extension requires window content and a native handle and rounds the rectangle to
 * whole pixels. The private overload maps both corners through Win32 and divides by the XAML
 * root's rasterization scale.
 */
using Microsoft.UI.Xaml;
using PInvoke;
using Briteza.Access;
using WinRT;
using WinRT.Interop;

namespace Snap.Windows.WinUI.Common.Views.Common;

public static class WindowExtensions
{
    public static BritezaAccessRect ScreenToWindow(this Window window, BritezaAccessRect sourceRect)
    {
        var xamlRoot = window?.Content?.XamlRoot;
        if (xamlRoot == null)
        {
            throw new ArgumentOutOfRangeException(nameof(window), $@"{nameof(ScreenToWindow)} - window and its contents cannot be null.");
        }

        var hWnd = WindowNative.GetWindowHandle(window);
        if (hWnd == IntPtr.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(window), $@"{nameof(ScreenToWindow)} - window does not have a valid window handle.");
        }

        return ScreenToWindow(
            hWnd,
            Convert.ToSingle(xamlRoot.RasterizationScale),
            (int)Math.Round(sourceRect.Left), (int)Math.Round(sourceRect.Top),
            (int)Math.Round(sourceRect.Width), (int)Math.Round(sourceRect.Height));
    }

    private static BritezaAccessRect ScreenToWindow(IntPtr hWnd, float rasterizationScale, int x, int y, int w, int h)
    {
        var tempRect = new RECT { left = x, top = y, right = x + w, bottom = y + h };
        // Passing two points maps the RECT's two corners; e.g. screen (300,200)-(400,250) with the
        // client origin at (100,100) and scale 1.5 gives left 133.3, top 66.7, width 66.7, height
        // 33.3.
        _ = User32.MapWindowPoints(IntPtr.Zero, hWnd, ref tempRect, 2);
        return new BritezaAccessRect(tempRect.left / rasterizationScale, tempRect.top / rasterizationScale, ((tempRect.right - tempRect.left) / rasterizationScale), (tempRect.bottom - tempRect.top) / rasterizationScale);
    }
}
