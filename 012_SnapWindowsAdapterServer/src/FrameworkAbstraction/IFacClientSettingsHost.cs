/*
 * Describes a FAC settings host that is also an IHost and must be disposed. It exposes the current
 * eye tracking profile, settable windows control and interaction modes, the tracked eye and the
 * wake-on-gaze state. It raises change events for the two modes and the tracked eye, checks mode
 * support and returns a settings snapshot.
 */
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies;
using Snap.Windows.Adapter.Contracts.FAC;
using System;

namespace Snap.Windows.Adapter.Server.FrameworkAbstraction
{
    internal interface IFacClientSettingsHost : IHost, IDisposable
    {
        string CurrentEyeTrackingProfile { get; }

        AdapterWindowsControlMode WindowsControlMode { get; set; }

        AdapterInteractionMode InteractionMode { get; set; }

        AdapterTrackedEye TrackedEye { get; }

        bool IsWakeOnGazeEnabled { get; }

        event EventHandler<AdapterInteractionMode> InteractionModeChanged;

        event EventHandler<AdapterWindowsControlMode> WindowsControlModeChanged;

        event EventHandler<AdapterTrackedEye> TrackedEyeChanged;

        bool IsWindowsControlModeSupported(AdapterWindowsControlMode mode);

        AdapterFacSettings GetSnapshot();

    }
}
