using Snap.Core.Common;
using Snap.Core.IO;
using Snap.Core.Services;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Represents the reason why the platform app launcher didn't launch an app in response to a launch request.
    /// </summary>
    public enum AppLaunchFailureReason
    {
        /// <summary>
        /// the platform is reported as unsupported.
        /// </summary>
        PlatformNotSupported = 0,

        /// <summary>
        /// the app is not installed.
        /// </summary>
        NotInstalled,

        /// <summary>
        /// the device is closed and the app isn't supported natively.
        /// </summary>
        ClosedDevice,

        /// <summary>
        /// the platform app launcher doesn't know the app uri specified.
        /// </summary>
        Unknown
    }

    //failure raised to indicate the launch failed
    public delegate void AppFailedLaunchEvent(LaunchableApplication launchable, AppLaunchFailureReason reason);

    /// <summary>
    /// Counterpart to AppFailedLaunchEvent for launches that are not reported as failed; it carries
    /// only the launchable application and no AppLaunchFailureReason.
    /// </summary>
    public delegate void AppLaunchEvent(LaunchableApplication launchable);
}
