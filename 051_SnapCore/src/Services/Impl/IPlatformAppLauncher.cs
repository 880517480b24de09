using System;
using System.Threading.Tasks;
using Snap.Core.Common;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// This service is available on all platforms and has a default implementation in Snap.Core which uses one of the Briteza.Shared
    /// implementation classes.  <br />  For the device platform that can communicate device info about Windows 10, the default
    /// implementation in Snap.Core will be used in most circumstances.  Unlike other services where platform-differences are significant,
    /// there really isn't much of a difference anymore between the different Windows implementations.
    /// </summary>
    public interface IPlatformAppLauncher
    {
        /// <summary>
        /// This is a uri that represents Snap itself.  May be partially qualified if desired; however, the 
        /// URI must be a valid URI following RFC3986, so can't have spaces, &amp;, and there are rules about special characters that need to be escaped
        /// that often don't need escaping in HTML parms/JS code. <br />  
        /// Typically, you won't need a fully qualified Uri because the AppLauncher can figure some of it out, or if the Uri protocol doesn't follow the DNS conventions.
        /// </summary>
        string UriForSelf { get; }

        /// <summary>
        /// This is the Windows 10 "work from home" / Shared URI name.  This AppLauncher may know it, or the client application might
        /// as well, especially when language neutral.  It allows the application to specify the Work from home app without having to know 
        /// whether the platform is device/PC and whether the PCs are coupled via SPAN/WiFi etc.
        /// </summary>
        string StudentCenterUri { get; }

        /// <summary>
        /// This is the AAC at Home "Work from home" / Shared URI name.  It allows the application to specify the Work from home app without having to know 
        /// whether the platform is device/PC and whether the PCs are coupled via SPAN/WiFi etc.
        /// </summary>
        string CommunicatorUri { get; }

        /// <summary>
        /// This is the scheme that represents Grid 3 on DM64.
        /// </summary>
        string GridUri { get; }

        /// <summary>
        /// This is the scheme that represents Adaptive Settings app on DM64
        /// </summary>
        string TouchAdaptiveSettingsUri { get; }

        /// <summary>
        /// This is the scheme that represents Touch Accessories' Review/Model app on DM64.
        /// It is one app that is associated with all the managed accessories.
        /// </summary>
        string ReviewAppUri { get; }

        /// <summary>
        /// This is the scheme uri to Screen mirroring app
        /// </summary>
        string ScreenMirrorUri { get; }

        /// <summary>
        /// This is the schem uri to computer control app (i.e. access key)
        /// </summary>
        string ComputerControlUri { get; }

        /// <summary>
        /// Gets the uri to the Eyefx app which bridges the old eyefx with the Sensory system
        /// </summary>
        string EyeFxUri { get; }

        /// <summary>
        /// Gets the uri to open the Mic/Privacy Setting app which configures system speech colelction
        /// </summary>
        string MicPrivacySettingAppUri { get; }

        /// <summary>
        ///  Gets the uri to the camera privacy setting app that configures camera common input driver
        /// </summary>
        string CameraPrivacySettingAppUri { get; }

        /// <summary>
        /// This is the PCS URI that represents Boardmaker7.
        /// </summary>
        string Boardmaker7Uri { get; }

        /// <summary>
        /// This is the scheme uri to the Browse accessory.
        /// </summary>
        string TDBrowseUri { get; }

        /// <summary>
        /// The is the scheme url to the Phone accessory.
        /// </summary>
        string TDPhoneUri { get; }

        /// <summary>
        /// This is the scheme url to the Switcher accessory.
        /// </summary>
        string TDSwitcherUri { get; }

        /// <summary>
        /// This is the scheme for eyefx2
        /// </summary>
        string SensoryEyeFx2Uri { get; }

        /// <summary>
        /// Scheme uri for TDTalk, grouped with the TDBrowse, TDPhone and TDSwitcher uris above.
        /// Like every uri property here it is a string, while IsInstalled, IsAvailableForPlatform,
        /// IsAvailableOnClosedDevice, LaunchAsync and LaunchEmbeddedAsync all take a Uri, so
        /// callers must build one first. The UriForSelf rules apply: the text must be a valid uri,
        /// so spaces, ampersands and other special characters must be escaped or building the Uri
        /// can fail. The three availability queries line up with the AppLaunchFailureReason values
        /// PlatformNotSupported, NotInstalled and ClosedDevice, so checking them before a launch
        /// lets a caller report why an app would not start. LaunchAsync and LaunchEmbeddedAsync
        /// return only false for an unsuccessful launch, not a reason, so the reason has to come
        /// from those queries or from AppFailedLaunchEvent.
        /// </summary>
        string TDTalkUri { get; }

        /// <summary>
        /// This is the scheme uri that links to the Windows Shortcuts setting app.
        /// </summary>
        string ShortcutsUri { get; }

        /// <summary>
        /// Is the app installed?
        /// </summary>
        /// <param name="appUri"></param>
        /// <returns>true if the app is installed.</returns>
        Task<bool> IsInstalled(Uri appUri);

        /// <summary>
        /// Does the app run on the current platform?
        /// </summary>
        /// <param name="appUri"></param>
        /// <returns>true if the app is supported on the current platform.</returns>
        Task<bool> IsAvailableForPlatform(Uri appUri);

        /// <summary>
        /// Is the app availble on the closed device?
        /// </summary>
        /// <param name="appUri"></param>
        /// <returns>true if the app is available on the closed device.</returns>
        Task<bool> IsAvailableOnClosedDevice(Uri appUri);

        /// <summary>
        /// Launches the specified app Uri.
        /// </summary>
        /// <param name="appUri">the uri for the app to launch</param>
        /// <param name="minimizeCurrentApp">whether to minimize the current app first.</param>
        /// <returns>true if the launch operation was successful.</returns>
        Task<bool> LaunchAsync(Uri appUri, bool minimizeCurrentApp);

        /// <summary>
        /// Embeds the specified app URI in the host area expected for the platform.  On DM64, this will occupy a localized scaffold.  
        /// On Windows, this will manage an App container.  This method should be called as and when the App Uri for the embedded application
        /// changes in the client app.
        /// </summary>
        /// <param name="appUri">the uri of the app to be lainched and embedded</param>
        /// <returns>true if the app was embedded successfully</returns>
        Task<bool> LaunchEmbeddedAsync(Uri appUri);
    }
}
