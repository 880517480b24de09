/*
 * Declares only the contract for the eye tracker. Callers subscribe to the events for connection,
 * control-mode and gaze-region changes, pass in the regions to watch, and query or launch applets
 * by URI; each async applet call yields a bool.
 */
using System;
using System.Threading.Tasks;
using Briteza.Access.BasicAccess;

namespace Snap.Core.Services
{
    /// <summary>
    /// The eye tracker as the program uses it: connection state, Windows control, gaze interaction
    /// regions and the tracker's applets. EmptyEyeTrackingWrapper stands in when there is no tracker.
    /// </summary>
    public interface IEyeControlWrapper
    {
        event EventHandler<bool> OnEyeTrackerConnectionStateChanged;

        event EventHandler<WindowsControlMode> OnWindowsControlModeChanged;

        /// <summary>
        /// Enter, leave and activate each carry a RegionEventArgs for the region concerned.
        /// </summary>
        event EventHandler<RegionEventArgs> OnInteractionRegionEnter;

        event EventHandler<RegionEventArgs> OnInteractionRegionLeave;

        event EventHandler<RegionEventArgs> OnInteractionRegionActivate;

        bool IsEyeTrackerConnected { get; }

        bool IsWakeOnGazeSupported { get; }

        bool IsWakeOnGazeEnabled { get; }

        bool IsEyeTrackerDeprecated { get; }

        bool IsWindowsControlSupported { get; }

        /// <summary>
        /// A settable mode; IsWindowsControlTypeSupported tests a WindowsControlMode value, and
        /// OnWindowsControlModeChanged carries one.
        /// </summary>
        WindowsControlMode WindowsControlMode { get; set; }

        void SuppressWindowsControl(bool suppress);

        bool IsWindowsControlTypeSupported(WindowsControlMode windowsControlType);

        bool IsBlinkActivationSupported();

        void SetIsEnabled(bool enabled);

        /// <summary>
        /// Takes the whole set of regions as one array; ClearAllInteractionRegions removes them all
        /// at once.
        /// </summary>
        void SetInteractionRegions(GazeSelectionInteractionRegion[] regions);

        void ClearAllInteractionRegions();

        Task<bool> LaunchApplet(Uri appletUri);

        Task<bool> IsAppletAvailableForPlatform(Uri appletUri);

        Task<bool> IsAppletInstalled(Uri appletUri);

        LegacyEyeControlSettings GetLegacySettings();
    }
}
