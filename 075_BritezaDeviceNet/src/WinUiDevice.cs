using System;
using Windows.System.Profile;
using Windows.System.Profile.SystemManufacturers;

namespace Briteza.Device.Net;

/// <summary>
/// Implementation of <see cref="IDevice"/> for WinUI device
/// </summary>
/// <remarks>
/// For WinUI, there is no easy way to know which OS is under the hood.
/// The device is often locked to specific devices providing dedicated
/// OS that marries specific customizations for the particular device.
/// <br />
/// WinUI is often deployed to HoloLens, Xbox game consoles, IoT Core devices
/// </remarks>
public class WinUiDevice : IDevice
{
	/// <summary>
	/// The factory runs once, on the first GetInfo call, and later calls return that same
	/// DeviceInfo.
	/// </summary>
	private readonly Lazy<DeviceInfo> _info = new(WinUiDeviceInfo.Factory);

	/// <summary>
	/// Get the current device information
	/// </summary>
	/// <returns>An object holding data about the current device</returns>
	public DeviceInfo GetInfo() => _info!.Value;

	private class WinUiDeviceInfo
	{
		public static DeviceInfo Factory()
		{
			// Values the platform does not report become empty strings, never null.
			string deviceManufacturer = SystemSupportInfo.LocalDeviceInfo?.SystemManufacturer ?? "";
			string deviceModel = SystemSupportInfo.LocalDeviceInfo?.SystemProductName ?? "";
			string deviceName   = SystemSupportInfo.LocalDeviceInfo?.FriendlyName?? "";
			string supportLink  = SystemSupportInfo.OemSupportInfo?.SupportLink?.AbsoluteUri ?? "";

			// DeviceFamilyVersion is a decimal string packing four 16-bit fields into 64 bits;
			// major 10, minor 0, build 19045, revision 1 formats as "10.0.19045.1". ulong.Parse
			// throws on a non-numeric string, and nothing here catches it.
			ulong versionNumber = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
			ulong major = (versionNumber & 0xFFFF000000000000L) >> 48;
			ulong minor = (versionNumber & 0x0000FFFF00000000L) >> 32;
			ulong build = (versionNumber & 0x00000000FFFF0000L) >> 16;
			ulong revision = (versionNumber & 0x000000000000FFFFL);

			string versionString = $"{major}.{minor}.{build}.{revision}";

			return new DeviceInfo(
				operatingSystem: OperatingSystem.Windows,
				systemVersion: versionString,
				manufacturer: deviceManufacturer,
				model: deviceModel,
				name: deviceName,
				supportUrl: supportLink);
		}
	}
}
