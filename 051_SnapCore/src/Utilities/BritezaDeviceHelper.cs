using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.Device;
using Briteza.Device.Battery;
using Briteza.HardwareInfo;

namespace Snap.Core.Utilities
{
	/// <summary>
	/// Static facade over device, hardware, licence and eye tracker services; each dependency is
	/// resolved from CoreIoc on first use and then cached for the process lifetime.
	/// </summary>
	public static class BritezaDeviceHelper
	{
		private static IDevice _device;
		/// <summary>
		/// Resolved on first access rather than at type load, so the container must be populated
		/// before any member here is used.
		/// </summary>
		private static IDevice Device => _device ?? (_device = CoreIoc.Provider.Resolve<IDevice>());
		
		private static IHardwareInfo _hardwareInfo;
		private static IHardwareInfo HardwareInfo => _hardwareInfo ?? (_hardwareInfo = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo());
		
		private static IBatteryStateProvider _batteryStateProvider;
		private static IBatteryStateProvider BatteryStateProvider => _batteryStateProvider ?? (_batteryStateProvider = CoreIoc.Provider.Resolve<IBatteryStateProvider>());

		private static IApplicationInfo _applicationInfo;
		private static IApplicationInfo ApplicationInfo => _applicationInfo ?? (_applicationInfo = CoreIoc.Provider.Resolve<IApplicationInfo>());

		private static IEyeControlWrapper _eyeControlWrapper;
		private static IEyeControlWrapper EyeControlWrapper => _eyeControlWrapper ?? (_eyeControlWrapper = CoreIoc.Provider.Resolve<IEyeControlWrapper>());

		/// <summary>
		/// Returns whether this hardware is a GibbonGaze device, used to disable features that don't exist on the eye tracker for example.
		/// </summary>
		/// <returns>True if this hardware is a GibbonGaze device, false if not</returns>
		public static bool IsGibbonGazeDevice()
		{
			return HardwareInfo.IsGibbonGazeHardware();
		}

		/// <summary>
		/// Returns whether this hardware is able to use eye gaze to control the app (such as GibbonGaze and ECE)
		/// </summary>
		/// <returns>True if this hardware can use eye gaze, false if not</returns>
		public static Task<bool> IsEyeGazeEnabledDeviceAsync(IDevice device = null, IHardwareLicensingServiceClient hardwareLicensingServiceClient = null, IEyeControlWrapper eyeControlWrapper = null)
		{
			// Callers may pass any of the services for testing; a null argument falls back to the
			// cached, container-resolved one.
			if(device == null)
			{
				device = Device;
			}

			Briteza.Device.OperatingSystem os = device.GetInfo().OperatingSystem;
			// Android needs GibbonGaze hardware plus the EyeTracker licence flag, Windows needs
			// only a connected tracker, and every other OS is never eye gaze enabled.
			switch(os)
			{
				case Briteza.Device.OperatingSystem.Android:
					return IsGibbonGazeWithEyeTrackingAsync(hardwareLicensingServiceClient);

				case Briteza.Device.OperatingSystem.Windows:
					if(eyeControlWrapper == null) {
						eyeControlWrapper = EyeControlWrapper;
					}
					bool isConnected = eyeControlWrapper != null && eyeControlWrapper.IsEyeTrackerConnected;
					return Task.FromResult(isConnected);

				default:
					return Task.FromResult(false);
			}
		}

		/// <summary>
		/// True only when the licensing client reports the Locked flag; with no client passed or
		/// registered it returns false instead of throwing.
		/// </summary>
		public async static Task<bool> IsClosed(IHardwareLicensingServiceClient hardwareLicensingServiceClient = null)
		{
			if(hardwareLicensingServiceClient == null)
			{
				CoreIoc.Provider.TryResolve(out hardwareLicensingServiceClient);
			}

			if(hardwareLicensingServiceClient == null)
			{
				return false;
			}

			SnapHardwareLicensedOptions licensedOptions = await hardwareLicensingServiceClient.GetLicensedOptionsAsync();
			return licensedOptions.HasFlag(SnapHardwareLicensedOptions.Locked);
		}


		public async static Task<bool> IsInAppRegistrationAllowed(IDevice device = null)
		{
			if(device == null)
			{
				device = Device;
			}

			Briteza.Device.OperatingSystem deviceOs = device.GetInfo().OperatingSystem;
			bool allowInAppRegistration = true;
			// Only Windows can block registration, and only when the licence is not Locked; every
			// other OS always allows it.
			if(deviceOs == Briteza.Device.OperatingSystem.Windows && !await IsClosed())
			{
				//Translator / Editor / Emulator
				allowInAppRegistration = false;
			}

			return allowInAppRegistration;
		}

		/// <summary>
		/// Returns the real percentage only while discharging or idle; while charging, or with any
		/// other status or no state at all, it reports 100.
		/// </summary>
		public static float GetEffectiveBatteryLevel(IBatteryStateProvider batteryStateProvider = null)
		{
			if(batteryStateProvider == null)
			{
				batteryStateProvider = BatteryStateProvider;
			}

			var state = batteryStateProvider.CurrentState;
			if(state != null)
			{
				if(state.Status == BatteryStatus.Discharging || state.Status == BatteryStatus.Idle)
				{
					return state.BatteryPercentage;
				}
			}

			//Windows can respond that battery is either Unknown or Other
			return 100;
		}

		/// <summary>
		/// Checks the target version, so an update is refused once it reaches a version that
		/// deprecates this hardware.
		/// </summary>
		public static bool CanUpdateDevice(Version toVersion)
		{
			return !IsDeprecatedDevice(toVersion);
		}

		public static bool IsDeprecatedDevice(IApplicationInfo applicationInfo = null)
		{
			if(applicationInfo == null) {
				applicationInfo = ApplicationInfo;
			}
			return IsDeprecatedDevice(applicationInfo.GetVersion());
		}

		/// <summary>
		/// An entry applies only when the version is at or above its key; for example 1.25.4 never
		/// runs the 1.25.5 check, while 1.25.5 and 2.0 do.
		/// </summary>
		private static bool IsDeprecatedDevice(Version version)
		{
			//tuple - version of Snap where the device was deprecated and method to check if the device is indeed deprecated
			foreach(var (deprecationVersion, deviceDeprecationCheck) in _deviceDeprecations.Select(x => (x.Key, x.Value)))
			{
				if(deprecationVersion <= version)
				{
					if(deviceDeprecationCheck.Invoke())
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Keyed by the first version that drops support; any entry whose check returns true marks
		/// the device as deprecated.
		/// </summary>
		private static readonly Dictionary<Version, Func<bool>> _deviceDeprecations = new Dictionary<Version, Func<bool>>
		{
			{ new Version(1, 25, 5), IsDeprecatedDevice_1_25_5 }
		};

		//1.25.5 Release - Announce HardwareTypes as obsolete if first generation of mounts and tablets
		private static bool IsDeprecatedDevice_1_25_5()
		{
			HardwareType type = HardwareInfo.HardwareType;
			// These two types are always deprecated; the two below only when the eye tracker
			// itself reports as deprecated.
			if(type == HardwareType.ISeries12 ||
			   type == HardwareType.ISeries15)
			{
				return true;
			}

			return (type == HardwareType.ISeries13 || type == HardwareType.Indi10) && EyeControlWrapper.IsEyeTrackerDeprecated;
		}

		private async static Task<bool> IsGibbonGazeWithEyeTrackingAsync(IHardwareLicensingServiceClient hardwareLicensingServiceClient = null)
		{
			// Non-GibbonGaze hardware returns false before any licensing call is made.
			if(!HardwareInfo.IsGibbonGazeHardware())
			{
				return false;
			}


			if(hardwareLicensingServiceClient == null)
			{
				CoreIoc.Provider.TryResolve(out hardwareLicensingServiceClient);
			}

			if(hardwareLicensingServiceClient == null)
			{
				return false;
			}

			SnapHardwareLicensedOptions licensedOptions = await hardwareLicensingServiceClient.GetLicensedOptionsAsync();
			return licensedOptions.HasFlag(SnapHardwareLicensedOptions.EyeTracker);
		}
	}
}
