using System.Threading.Tasks;
using Briteza.Access;
using Briteza.Access.BasicAccess;

namespace Snap.Core.Services.Impl
{
	/// <summary>
	/// An implementation of <see cref="IEyeControlWrapper" /> that does nothing
	/// </summary>
	public class EmptyEyeTrackingWrapper : IEyeControlWrapper
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public EmptyEyeTrackingWrapper()
		{
			// we have no way to actually call these events in a way that would be meaningful to a caller, so we'll
			// just try to call it once. If we someday retrieve states across process boundaries or something like that,
			// these code blocks could be moved outside the constructor.
			OnEyeTrackerConnectionStateChanged?.Invoke(this, false);
			OnWindowsControlModeChanged?.Invoke(this, WindowsControlMode.Invalid);
			OnInteractionRegionEnter?.Invoke(this, null);
			OnInteractionRegionLeave?.Invoke(this, null);
			OnInteractionRegionActivate?.Invoke(this, null);
		}

		/// <inheritdoc />
		public event System.EventHandler<bool> OnEyeTrackerConnectionStateChanged;

		/// <inheritdoc />
		public event System.EventHandler<WindowsControlMode> OnWindowsControlModeChanged;

		/// <inheritdoc />
		public event System.EventHandler<RegionEventArgs> OnInteractionRegionEnter;

		/// <inheritdoc />
		public event System.EventHandler<RegionEventArgs> OnInteractionRegionLeave;

		/// <inheritdoc />
		public event System.EventHandler<RegionEventArgs> OnInteractionRegionActivate;

		/// <inheritdoc />
		public bool IsEyeTrackerConnected => false;

		/// <inheritdoc />
		public bool IsWakeOnGazeSupported => false;

		/// <inheritdoc />
		public bool IsWakeOnGazeEnabled => false;

		/// <inheritdoc />
		public bool IsEyeTrackerDeprecated => false;

		/// <inheritdoc />
		public bool IsWindowsControlSupported { get; }

		/// <inheritdoc />
		public WindowsControlMode WindowsControlMode { get; set; }

		/// <inheritdoc />
		public void SuppressWindowsControl(bool suppress)
		{
			
		}

		/// <inheritdoc />
		public bool IsWindowsControlTypeSupported(WindowsControlMode windowsControlType)
		{
			// Every capability query reports false, so callers take their no-tracker path.
			return false;
		}

		/// <inheritdoc />
		public bool IsBlinkActivationSupported()
		{
			// Blink activation is always reported as unsupported.
			return false;
		}

		/// <inheritdoc />
		public void SetIsEnabled(bool enabled){}

		/// <inheritdoc />
		public void SetInteractionRegions(GazeSelectionInteractionRegion[] regions){}

		/// <inheritdoc />
		public void ClearAllInteractionRegions(){}

		/// <inheritdoc />
		public Task<bool> LaunchApplet(System.Uri appletUri)
		{
			// Completes at once with false instead of faulting, so awaiting callers continue
			// normally.
			return Task.FromResult(false);
		}

		/// <inheritdoc />
		public Task<bool> IsAppletAvailableForPlatform(System.Uri appletUri)
		{
			// Applets are always reported unavailable on this platform.
			return Task.FromResult(false);
		}

		/// <inheritdoc />
		public Task<bool> IsAppletInstalled(System.Uri appletUri)
		{
			// Applets are always reported as not installed.
			return Task.FromResult(false);
		}

		/// <inheritdoc />
		public LegacyEyeControlSettings GetLegacySettings()
		{
			// Callers must handle a null result, meaning there are no legacy settings to migrate.
			return null;
		}
	}
}
