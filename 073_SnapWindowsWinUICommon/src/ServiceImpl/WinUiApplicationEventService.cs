/*
 * Turns WinUI window and display-power events into activation and closing signals for the shared
 * application event base class. Window activation, visibility and display-status changes become
 * calls to HandleActivatedStateChanged with whether the app should count as active. Closing the
 * window forces a resign-active step before the service reports itself closed. Each handler starts
 * its async work without awaiting it and gives the logger to FireAndForget.
 */
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.System.Power;

using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Core.Services.Impl;

using System;
using System.Threading.Tasks;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

/// <summary>
/// Provides WinUI-specific notifications for application lifecycle events.
/// </summary>
public sealed class WinUiApplicationEventService : ApplicationEventServiceBase
{
    private readonly SnapWindow _snapWindow;
    private bool _closed;
    private readonly Microsoft.Extensions.Logging.ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WinUiApplicationEventService>>();

    public WinUiApplicationEventService(SnapWindow snapWindow)
    {
        _snapWindow = snapWindow;
        // All three window events feed the same base-class state. Activation and visibility both
        // map to one active flag.
        _snapWindow.Activated += OnWindowActivated;
        _snapWindow.VisibilityChanged += OnWindowVisibilityChanged;
        _snapWindow.Closed += OnWindowClosed;

        PowerManager.DisplayStatusChanged += OnPowerManagerDisplayStatusChanged;
    }

    /// <summary>
    /// The base class reads this. It reflects the window's own activation state rather than the
    /// last value passed to HandleActivatedStateChanged.
    /// </summary>
    protected override bool ApplicationActive => _snapWindow.IsActivated;

    protected override bool ApplicationClosed => _closed;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _snapWindow.Activated -= OnWindowActivated;
            _snapWindow.VisibilityChanged -= OnWindowVisibilityChanged;

            PowerManager.DisplayStatusChanged -= OnPowerManagerDisplayStatusChanged;
        }

        base.Dispose(disposing);
    }

    private void OnWindowActivated(object sender, WindowActivatedEventArgs args)
    {
        // Both CodeActivated and PointerActivated count as active. Only Deactivated reports false.
        HandleActivatedStateChanged(args.WindowActivationState != WindowActivationState.Deactivated).FireAndForget(_logger);
    }

    private void OnWindowVisibilityChanged(object sender, WindowVisibilityChangedEventArgs args)
    {
        HandleActivatedStateChanged(args.Visible).FireAndForget(_logger);
    }

    private void OnWindowClosed(object sender, WindowEventArgs args)
    {
        OnWindowClosedAsync().FireAndForget(_logger);
    }

    private async Task OnWindowClosedAsync()
    {
        // The flag is set only after the resign-active step finishes, so ApplicationClosed stays
        // false while that step runs.
        await ForceAppWillResignActive();
        _closed = true;
    }

    private void OnPowerManagerDisplayStatusChanged(object sender, object unused)
    {
        // The status is read here, before dispatching, so the queued callback uses the value seen
        // when the event fired.
        var powerDisplayStatus = PowerManager.DisplayStatus;
        if (powerDisplayStatus == DisplayStatus.Dimmed)
        {
            // A dimmed display changes nothing. Only On and Off are passed on.
            return;
        }

        // The power event is handled off the window's dispatcher, so the check and the call are
        // queued onto the window's DispatcherQueue.
        _snapWindow.DispatcherQueue.TryEnqueue(
            DispatcherQueuePriority.Normal,
            () =>
            {
                // An inactive window is left alone, so turning the display on cannot mark an
                // unfocused app as active.
                if (!_snapWindow.IsActivated)
                {
                    return;
                }

                HandleActivatedStateChanged(powerDisplayStatus == DisplayStatus.On).FireAndForget(_logger);
            });
    }
}
