/*
 * Maps window-relative interaction regions onto the eye tracker's screen-space interactors and
 * relays gaze focus changes as enter, leave and activate events. SetInteractionRegions converts
 * each region's rectangle to physical screen pixels and replaces the whole interactor set in one
 * begin/commit batch. Start subscribes to gaze focus, and OnGazeFocus records CurrentFocusId
 * before calling the virtual enter or leave hook that subclasses can intercept. Stop clears the
 * interactors, unsubscribes, and raises a final leave for any region still focused.
 */
using Microsoft.UI.Xaml;
using System;
using Snap.Core.Services;
using Snap.Windows.Adapter.Contracts.FAC;
using Snap.Windows.WinUI.Common.Utilities;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Tobii.InteractionLib;
using PInvoke;
using Snap.Core.Ioc;
using Snap.Windows.WinUI.Common.Views.Common;
using WinRT.Interop;

namespace Snap.Windows.WinUI.Common.EyeTracking;

public class DwellRegionMonitor 
{
    private readonly IntPtr _hWnd;

    protected readonly IInteractionLib _intLib;

    private readonly Window _window;

    public DwellRegionMonitor(Window window, IInteractionLib intLib)
    {
        _window = window;
        // The handle is captured once at construction; if it is zero, SetInteractionRegions does
        // nothing.
        _hWnd = WindowNative.GetWindowHandle(_window);
        _intLib = intLib;
    }

    public event EventHandler<RegionEventArgs>? OnInteractionRegionEnter;

    public event EventHandler<RegionEventArgs>? OnInteractionRegionLeave;

    public event EventHandler<RegionEventArgs>? OnInteractionRegionActivate;

    public AccessMethodState AccessMethodState { get; set; }

    protected int? CurrentFocusId { get; private set; }

    public virtual void Start(AccessMethodState accessMethodState)
    {
        AccessMethodState = accessMethodState;
        _intLib.GazeFocusEvent += OnGazeFocus;
    }

    public virtual void Stop()
    {
        ClearAllInteractionRegions();

        _intLib.GazeFocusEvent -= OnGazeFocus;

        if (CurrentFocusId != null)
        {
            OnInteractionRegionLeave?.Invoke(this, new RegionEventArgs((int)CurrentFocusId));
            CurrentFocusId = null;
        }
    }

    /// <summary>
    /// Null or empty input returns early and leaves the existing interactors in place; any other
    /// call removes all previous interactors before adding the new ones.
    /// </summary>
    public void SetInteractionRegions(GazeSelectionInteractionRegion[]? regions)
    {
        if (regions == null || regions.Length == 0 || _hWnd == IntPtr.Zero)
        {
            return;
        }

        var scale = Convert.ToSingle(_window.Content?.XamlRoot?.RasterizationScale ?? 1);
        var clientRect = new PInvoke.RECT();
        // GetClientRect gives a rectangle whose origin is zero, and mapping its two corner points
        // to the desktop turns left and top into the client area's screen position.
        User32.GetClientRect(_hWnd, out clientRect);
        User32.MapWindowPoints(_hWnd, IntPtr.Zero, ref clientRect, 2);
        float offsetX = Convert.ToSingle(clientRect.left);
        float offsetY = Convert.ToSingle(clientRect.top);

        _intLib.BeginInteractorUpdates();

        _intLib.ClearInteractors();
        foreach (var region in regions)
        {
            _intLib.AddOrUpdateInteractor((ulong)region.Id, WindowToScreen(offsetX, offsetY, scale, region.Rect), 0);
        }

        _intLib.CommitInteractorUpdates();
    }

    public void ClearAllInteractionRegions()
    {
        _intLib.BeginInteractorUpdates();
        _intLib.ClearInteractors();
        _intLib.CommitInteractorUpdates();
    }

    protected virtual void OnInteractionRegionEntered(int regionId)
    {
        OnInteractionRegionEnter?.Invoke(this, new RegionEventArgs(regionId));
    }

    protected virtual void OnInteractionRegionLeft(int regionId)
    {
        OnInteractionRegionLeave?.Invoke(this, new RegionEventArgs(regionId));
    }

    protected virtual void OnInteractionRegionActivated(int regionId)
    {
        OnInteractionRegionActivate?.Invoke(this, new RegionEventArgs(regionId));
    }

    private void OnGazeFocus(GazeFocus gazeFocus)
    {
        // CurrentFocusId is set before the hooks run so an override, such as the blink monitor,
        // sees the new focus. On focus loss the leave event carries the interactor id supplied
        // with that focus event.
        CurrentFocusId = gazeFocus.hasFocus ? (int)gazeFocus.interactorId : null;

        if (gazeFocus.hasFocus)
        {
            OnInteractionRegionEntered((int)gazeFocus.interactorId);
        }
        else
        {
            OnInteractionRegionLeft((int)gazeFocus.interactorId);
        }
    }

    /// <summary>
    /// Scales from layout units to pixels, then offsets by the client origin. For example, with
    /// scale 1.5, client origin (100, 50) and rect (10, 20, 40, 30), the result is (115, 80, 60,
    /// 45).
    /// </summary>
    private static Rectangle WindowToScreen(float windowOffsetX, float windowOffsetY, float scale, BritezaAccessRect rect)
    {
        return new Rectangle(
            (rect.Left * scale) + windowOffsetX,
            (rect.Top * scale) + windowOffsetY,
            rect.Width * scale,
            rect.Height * scale);
    }
}
