using System;
using System.Threading.Tasks;
using Snap.Core.Services;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

/// <summary>
///     This IWindowingService implementation is specific to the UI framework, so we declare it in that project.
/// </summary>
public class WinUiWindowingService : IWindowingService
{
    private readonly Microsoft.UI.Xaml.Window _window;

    public WinUiWindowingService(Microsoft.UI.Xaml.Window window)
    {
        _window = window;
    }

    /// <summary>
    /// Returns false when the window has no native handle yet. Otherwise it returns true once
    /// minimise is requested, whatever ShowWindow reports.
    /// </summary>
    public Task<bool> MinimizeAsync()
    {
        var windowHandle = WinRT.Interop.WindowNative.GetWindowHandle(_window);
        if (windowHandle == IntPtr.Zero)
        {
            return Task.FromResult(false);
        }

        PInvoke.User32.ShowWindow(windowHandle, PInvoke.User32.WindowShowStyle.SW_MINIMIZE);
        return Task.FromResult(true);
    }
}
