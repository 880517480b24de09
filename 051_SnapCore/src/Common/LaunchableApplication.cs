using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Ioc;
using Briteza.LanguageModel.Core;
using Snap.Core.Locale;

namespace Snap.Core.Common
{
    /// <summary>
    ///     Represents an application that can be launched.
    /// </summary>
    public abstract class LaunchableApplication : IEquatable<LaunchableApplication>
    {
        /// <summary>
        ///     Creates a new <see cref="LaunchableApplication"/> instance.
        /// </summary>
        protected LaunchableApplication()
        {
        }

        /// <summary>
        ///     Creates a new <see cref="LaunchableApplication"/> instance.
        /// </summary>
        /// <param name="commandLine">
        ///     A command line that will be passed to the application when
        ///     it is launched.
        /// </param>
        /// <param name="allowOnClosedDevice">
        ///     True if the application is allowed to be launched on
        ///     a closed device; otherwise, false.
        /// </param>
        protected LaunchableApplication(string commandLine, bool allowOnClosedDevice)
        {
            // Both values are set by constructors; they can later change only through
            // DeepCopyParameters.
            CommandLine = commandLine;
            AllowOnClosedDevice = allowOnClosedDevice;
        }

        /// <summary>
        ///     The friendly name for the application.
        /// </summary>
        [JsonIgnore]
        public abstract string FriendlyName { get; }

        /// <summary>
        ///     True if the application's gaze features are enabled on the platform; otherwise, false.
        /// </summary>
        [JsonIgnore]
        public abstract bool IsGazeEnabled { get; }

        /// <summary>
        ///     True if the application may be launched when the device is closed; otherwise, false.
        /// </summary>
        [JsonIgnore]
        public bool AllowOnClosedDevice { get; private set; }

        /// <summary>
        ///     The uri that will launch the application.
        /// </summary>
        [JsonIgnore]
        public Uri Uri => GetCompleteUri();

        /// <summary>
        ///     A localized string that will be displayed when application is
        ///     not installed on device.
        /// </summary>
        [JsonIgnore]
        public abstract string NotInstalledString { get; }

        /// <summary>
        ///     A localized string that will be dispalayed when application is
        ///     not available on a platform, e.g. "Not supported by iOS".
        /// </summary>
        [JsonIgnore]
        public abstract string NotAvailableString { get; }

        /// <summary>
        ///     A localized string that will be displayed when application cannot be
        ///     launched because device is in a closed state.
        /// </summary>
        [JsonIgnore]
        public virtual string NotAvailableOnClosedDeviceString => string.Format(Strings.LaunchApplicationClosedDeviceErrorFormat, FriendlyName);

        /// <summary>
        ///     Returns the icon for the application if there is one; otherwise, null.
        /// </summary>
        public abstract IBritezaImage GetIcon();

        /// <summary>
        ///     A delegate method used to launch the application.
        /// </summary>
        [JsonIgnore]
        public virtual Func<Task<bool>> LaunchDelegate { get; }

        /// <summary>
        ///     Indicates whether an instance of the current LaunchableApplication is equal
        ///     to another object.
        /// </summary>
        /// <param name="other">
        ///     An object to compare to this instance.
        /// </param>
        /// <returns>
        ///     True if this instance is equal to <paramref name="other"/>; otherwise, false.
        /// </returns>
        /// <remarks>
        ///     Derived types must consider applications equal if the application's unique
        ///     properties identical. The <see cref="CommandLine"/> property is common to all
        ///     launchable application types and is already compared by this base implementation.
        /// </remarks>
        public virtual bool Equals(LaunchableApplication other) => other != null && string.Equals(CommandLine, other.CommandLine);

        /// <summary>
        ///     Determines whether an instance of the current LaunchableApplication
        ///     is installed.
        /// </summary>
        public virtual Task<bool> IsInstalled() => AppLauncher.IsAppInstalled(Uri);

        /// <summary>
        ///     Determines whether an instance of the current LaunchableApplication
        ///     is available for the current platform.
        /// </summary>
        public virtual Task<bool> IsAvailableForPlatform() => AppLauncher.IsAvailableForPlatform(Uri);

        /// <summary>
        ///     Determine whether an instance of the current LaunchableApplication
        ///     is available on a closed device.
        /// </summary>
        public virtual Task<bool> IsAvailableOnClosedDevice() => AppLauncher.IsAvailableOnClosedDevice(Uri, AllowOnClosedDevice);

        /// <summary>
        ///     Gets the label text used when the current LaunchableApplication
        ///     is auto-populated on the command bar.
        /// </summary>
        /// <param name="languageModel">
        ///     The current language model.
        /// </param>
        public virtual string GetAutoPopulateLabel(ILanguageModel languageModel) => string.Format(Localizer.Instance.Localize("LaunchApplicationCommandDescriptionFormat", languageModel.CultureInfo), FriendlyName);

        /// <summary>
        ///     Gets a summary description of the current LaunchableApplication.
        /// </summary>
        public virtual string GetDescriptionText() => FriendlyName;

        /// <summary>
        ///     Launch an instance of the current LaunchableApplication.
        /// </summary>
        public Task<bool> Launch() => AppLauncher.LaunchApp(this);

        /// <summary>
        ///     Makes a deep copy of the current LaunchableApplication.
        /// </summary>
        public LaunchableApplication DeepCopy()
        {
            // The runtime type needs a public parameterless constructor, or
            // Activator.CreateInstance throws. AllowOnClosedDevice is then copied from this
            // instance by DeepCopyParameters, along with CommandLine.
            LaunchableApplication dstLaunchableApplication = Activator.CreateInstance(GetType()) as LaunchableApplication;
            if (dstLaunchableApplication == null)
            {
                return null;
            }

            // Overrides copy their own fields first and call the base last, so CommandLine is set
            // last.
            DeepCopyParameters(dstLaunchableApplication);

            return dstLaunchableApplication;
        }

        /// <summary>
        ///     Makes a deep copy of the current LaunchableApplication's parameters.
        /// </summary>
        /// <param name="dstLaunchableApplication">
        ///     The destination LaunchableApplication for which to copy parameters.
        /// </param>
        public virtual void DeepCopyParameters(LaunchableApplication dstLaunchableApplication)
        {
            var destination = dstLaunchableApplication;
            if (destination == null)
            {
                return;
            }

            destination.AllowOnClosedDevice = AllowOnClosedDevice;
            destination.CommandLine = CommandLine;
        }

        /// <summary>
        ///     Gets the complete launch URI for the current LaunchableApplication.
        /// </summary>
        protected virtual Uri GetCompleteUri()
        {
            // Command line is passed to the app via the query string.
            UriBuilder uriBuilder = new UriBuilder(GetBaseUri());
            // A null or empty CommandLine leaves the query unset, so the result is just the base
            // URI.
            if (!string.IsNullOrEmpty(CommandLine))
            {
                // Note that we prefix with space (to support multiple command lines)
                // and UriBuilder prefixes with a '?' when there is a non-emtpy query string.
                uriBuilder.Query = " " + CommandLine;
            }

            return uriBuilder.Uri;
        }

        /// <summary>
        ///     The application command line.
        /// </summary>
        public string CommandLine { get; private set; }

        /// <summary>
        ///     Gets the base App Launcher URI.
        /// </summary>
        protected abstract Uri GetBaseUri();

        /// <summary>
        ///     Gets the lazily-initialized app launcher service.
        /// </summary>
        protected AppLauncherService AppLauncher => _lazyAppLauncher.Value;
        /// <summary>
        /// Construction never touches CoreIoc; the first use of AppLauncher does, and each instance
        /// keeps its own Lazy.
        /// </summary>
        private readonly Lazy<AppLauncherService> _lazyAppLauncher = new Lazy<AppLauncherService>(() => CoreIoc.Provider.Resolve<AppLauncherService>());
    }

    /// <summary>
    ///     Represents a launchable application from the app launcher whitelist.
    /// </summary>
    public class LaunchableWhitelistApplication : LaunchableApplication
    {
        private static WhitelistApplicationValueConverter WhitelistApplicationValueConverter
        {
            // Created on first use and shared by every instance of this type.
            get  { return _whitelistApplicationValueConverter ?? (_whitelistApplicationValueConverter = new WhitelistApplicationValueConverter()); }
        }

        private static WhitelistApplicationValueConverter _whitelistApplicationValueConverter;

        /// <summary>
        /// Resolved once and cached in a static field, so a later change to the CoreIoc
        /// registration is not picked up.
        /// </summary>
        private static IResourceService ResourceService => _resourceService ?? (_resourceService = CoreIoc.Provider.Resolve<IResourceService>());

        private static IResourceService _resourceService;

        /// <summary>
        ///     Creates a new <see cref="LaunchableWhitelistApplication"/> instance.
        /// </summary>
        public LaunchableWhitelistApplication()
        {
        }

        /// <summary>
        ///     Creates a new <see cref="LaunchableWhitelistApplication"/> instance.
        /// </summary>
        /// <param name="whitelistApplication">
        ///     The whitelist application type to launch.
        /// </param>
        /// <param name="commandLine">
        ///     A command line that will be passed to the application when
        ///     it is launched.
        /// </param>
        [JsonConstructor]
        public LaunchableWhitelistApplication(WhitelistApplication whitelistApplication, string commandLine = null)
            : base(commandLine, allowOnClosedDevice: true)
        {
            // Instances built here, including by JSON, are flagged as allowed on a closed device;
            // the parameterless constructor leaves AllowOnClosedDevice false.
            WhitelistApplication = whitelistApplication;
        }

        /// <summary>
        ///     Gets the application type.
        /// </summary>
        public WhitelistApplication WhitelistApplication { get; private set; }

        /// <summary>
        ///     The friendly name for the current application type.
        /// </summary>
        public override string FriendlyName => GetFriendlyName(WhitelistApplication);

        /// <summary>
        ///     True if the application's gaze features are enabled on the platform; otherwise, false.
        /// </summary>
        public override bool IsGazeEnabled => GetIsGazeEnabled(WhitelistApplication);

        /// <summary>
        ///     A localized string that will be displayed when application is
        ///     not installed on device.
        /// </summary>
        public override string NotInstalledString
        {
            get
            {
                // Values without a case fall through to null.
                switch (WhitelistApplication)
                {
                    case WhitelistApplication.Communicator5:
                        return Strings.InstallCommunicatorKey;
                    case WhitelistApplication.Grid3:
                        return Strings.InstallGridKey2;
                    case WhitelistApplication.StudentCenter:
                        return Strings.InstallSCMPKey;
                    case WhitelistApplication.ScrCpy:
                        return Strings.InstallScreenMirrorKey;
                    case WhitelistApplication.EyeFx:
                        return Strings.InstallEyeFxKey;
                    case WhitelistApplication.ComputerControl:
                        return Strings.InstallComputerControlKey;
                    case WhitelistApplication.Boardmaker7StudentCenter:
                        return Strings.InstallBoardmaker7Key;
                    case WhitelistApplication.TDBrowse:
                        return Strings.InstallTDBrowseKey;
                    case WhitelistApplication.TDPhone:
                        return Strings.InstallTDPhoneKey;
                    case WhitelistApplication.TDSwitcher:
                        return Strings.InstallTDSwitcherKey;
                    case WhitelistApplication.SensoryEyeFx2:
                        return Strings.InstallSensoryEyeFx2Key;
                    case WhitelistApplication.TDTalk:
                        return Strings.InstallTDTalkKey;
                    case WhitelistApplication.Shortcuts:
                        return Strings.InstallShortcutsKey;
                }
                return null;
            }
        }

        /// <summary>
        ///     A localized string that will be dispalayed when application is
        ///     not available on a platform, e.g. "Not supported by iOS".
        /// </summary>
        public override string NotAvailableString
        {
            get
            {
                // StudentCenter, Boardmaker7StudentCenter and any value without a case get null.
                switch (WhitelistApplication)
                {
                    case WhitelistApplication.Communicator5:
                        return Strings.CommunicatorNotAvailable;
                    case WhitelistApplication.Grid3:
                        return Strings.GridNotAvailable;
                    case WhitelistApplication.ComputerControl:
                        return Strings.ComputerControlNotAvailable;
                    case WhitelistApplication.EyeFx:
                        return Strings.EyeFxNotAvailable;
                    case WhitelistApplication.ScrCpy:
                        return Strings.ScreenMirrorNotAvailable;
                    case WhitelistApplication.TDBrowse:
                        return Strings.TDBrowseNotAvailable;
                    case WhitelistApplication.TDPhone:
                        return Strings.TDPhoneNotAvailable;
                    case WhitelistApplication.TDSwitcher:
                        return Strings.TDSwitcherNotAvailable;
                    case WhitelistApplication.SensoryEyeFx2:
                        return Strings.SensoryEyeFx2NotAvailable;
                    case WhitelistApplication.TDTalk:
                        return Strings.TDTalkNotAvailable;
                    case WhitelistApplication.Shortcuts:
                        return Strings.ShortcutsNotAvailable;
                }
                return null;
            }
        }

        /// <summary>
        ///     Returns the icon for the application if there is one; otherwise, null.
        /// </summary>
        public override IBritezaImage GetIcon() => GetIcon(WhitelistApplication);

        /// <summary>
        ///     Makes a deep copy of the current LaunchableWhitelistApplication's parameters.
        /// </summary>
        /// <param name="dstLaunchableApplication">
        ///     The destination LaunchableApplication for which to copy parameters.
        /// </param>
        public override void DeepCopyParameters(LaunchableApplication dstLaunchableApplication)
        {
            // A destination of any other type is left untouched, CommandLine included, because the
            // base call is never reached.
            if (!(dstLaunchableApplication is LaunchableWhitelistApplication destination))
            {
                return;
            }
            destination.WhitelistApplication = WhitelistApplication;

            // Ensure base properties are copied after deriived properties
            // because launch validation occurs in setter, causing problems
            // if launcheable application associated with base property 
            // (e.g. CommandLine) is not yet set properly.
            base.DeepCopyParameters(destination);
        }

        /// <summary>
        ///     Indicates whether an instance of the current LaunchableWhitelistApplication is equal
        ///     to another object.
        /// </summary>
        /// <param name="other">
        ///     An object to compare to this instance.
        /// </param>
        /// <returns>
        ///     True if this instance is equal to <paramref name="other"/>; otherwise, false.
        /// </returns>
        /// <remarks>
        ///     Two LaunchableWhitelistApplication instances must have matching Whitelist applications
        ///     to be considered equal.
        /// </remarks>
        public override bool Equals(LaunchableApplication other)
        {
            // Null check.
            if (!(other is LaunchableWhitelistApplication whitelistedLaunchableApp))
            {
                // other must be a LaunchableWhitelistApplication or a subclass; the base call then
                // compares CommandLine.
                return false;
            }

            // Whitelist app property of both must be a Match.
            return WhitelistApplication == whitelistedLaunchableApp.WhitelistApplication && base.Equals(other);
        }

        /// <summary>
        ///     Gets the friendly name for the specified application.
        /// </summary>
        public static string GetFriendlyName(WhitelistApplication application) => WhitelistApplicationValueConverter.ConvertUsingCultureInfo(application, typeof(WhitelistApplication), ValueConverterOption.Name, Strings.Culture);

        /// <summary>
        ///     Gets the value indicating whether gaze is enabled for the specified application.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <returns>True, if gaze is enabled for the application; otherwise, false.</returns>
        public static bool GetIsGazeEnabled(WhitelistApplication application)
        {
            // Values without a case are treated as not gaze enabled, the same as ScrCpy and
            // Shortcuts.
            switch (application)
            {
                case WhitelistApplication.Communicator5:
                case WhitelistApplication.Grid3:
                case WhitelistApplication.StudentCenter:
                case WhitelistApplication.EyeFx:
                case WhitelistApplication.ComputerControl:
                case WhitelistApplication.Boardmaker7StudentCenter:
                case WhitelistApplication.TDBrowse:
                case WhitelistApplication.TDPhone:
                case WhitelistApplication.TDSwitcher:
                case WhitelistApplication.SensoryEyeFx2:
                case WhitelistApplication.TDTalk:
                    return true;
                case WhitelistApplication.ScrCpy:
                case WhitelistApplication.Shortcuts:
                    return false;
            }
            return false;
        }

        /// <summary>
        ///     Gets the icon for the specified application.
        /// </summary>
        /// <param name="application">
        ///     The application.
        /// </param>
        public static IBritezaImage GetIcon(WhitelistApplication application)
        {
            string resourceKey = null;
            switch (application)
            {
                case WhitelistApplication.Communicator5:
                {
                    resourceKey = "c5_app_icon.png";
                    break;
                }
                case WhitelistApplication.Grid3:
                {
                    resourceKey = "grid3_app_icon.png";
                    break;
                }
                case WhitelistApplication.StudentCenter:
                {
                    resourceKey = "studentcenter_app_icon.png";
                    break;
                }
                case WhitelistApplication.ScrCpy:
                {
                    resourceKey = "phone_mirror_app_icon.png";
                    break;
                }
                case WhitelistApplication.EyeFx:
                {
                    resourceKey = "sensory_eyefx_app_icon.png";
                    break;
                }
                case WhitelistApplication.ComputerControl:
                {
                    resourceKey = "computer_control_app_icon.png";
                    break;
                }
                case WhitelistApplication.Boardmaker7StudentCenter:
                {
                    resourceKey = "boardmaker7_app_icon.png";
                    break;
                }
                case WhitelistApplication.TDBrowse:
                {
                    resourceKey = "tdbrowse_app_icon.png";
                    break;
                }
                case WhitelistApplication.TDPhone:
                {
                    resourceKey = "tdphone_app_icon.png";
                    break;
                }
                case WhitelistApplication.TDSwitcher:
                {
                    resourceKey = "tdswitcher_app_icon.png";
                    break;
                }
                case WhitelistApplication.SensoryEyeFx2:
                {
                    resourceKey = "sensory_eyefx2_app_icon.png";
                    break;
                }
                case WhitelistApplication.TDTalk:
                {
                    resourceKey = "tdtalk_app_icon.png";
                    break;
                }
                case WhitelistApplication.Shortcuts:
                {
                    resourceKey = "shortcuts_app_icon.png";
                    break;
                }
            }

            // Values without an icon return null before ResourceService is ever resolved.
            if (string.IsNullOrEmpty(resourceKey))
            {
                return null;
            }
            return ResourceService.GetImage(resourceKey);
        }

        /// <summary>
        ///     Gets the base App Launcher URI.
        /// </summary>
        protected override Uri GetBaseUri()
        {
            // A value without a case yields null, and UriBuilder in GetCompleteUri throws
            // ArgumentNullException for a null base URI.
            switch (WhitelistApplication)
            {
                case WhitelistApplication.Communicator5:
                    return new Uri(AppLauncher.CommunicatorUri);
                case WhitelistApplication.Grid3:
                    return new Uri(AppLauncher.GridUri);
                case WhitelistApplication.StudentCenter:
                    return new Uri(AppLauncher.StudentCenterUri);
                case WhitelistApplication.ScrCpy:
                    return new Uri(AppLauncher.ScreenMirrorUri);
                case WhitelistApplication.EyeFx:
                    return new Uri(AppLauncher.EyeFxUri);
                case WhitelistApplication.ComputerControl:
                    return new Uri(AppLauncher.ComputerControlUri);
                case WhitelistApplication.Boardmaker7StudentCenter:
                    return new Uri(AppLauncher.Boardmaker7Uri);
                case WhitelistApplication.TDBrowse:
                    return new Uri(AppLauncher.TDBrowseUri);
                case WhitelistApplication.TDPhone:
                    return new Uri(AppLauncher.TDPhoneUri);
                case WhitelistApplication.TDSwitcher:
                    return new Uri(AppLauncher.TDSwitcherUri);
                case WhitelistApplication.SensoryEyeFx2:
                    return new Uri(AppLauncher.SensoryEyeFx2Uri);
                case WhitelistApplication.TDTalk:
                    return new Uri(AppLauncher.TDTalkUri);
                case WhitelistApplication.Shortcuts:
                    return new Uri(AppLauncher.ShortcutsUri);
            }
            return null;
        }

        /// <summary>
        ///     Gets the complete launch URI for the current LaunchableWhitelistApplication.
        /// </summary>
        protected override Uri GetCompleteUri()
        {
            // Command line is passed to the app via the query string.
            var uriBuilder = new UriBuilder(GetBaseUri());

            var fullCommandLine = CommandLine;

            // Example: TDSwitcher with CommandLine "-a" gives "-a --show". With a null CommandLine
            // the concatenation gives " --show", which GetFormattedQuery then prefixes with a
            // second space.
            var implicitCommandLine = GetImplicitCommandLine(WhitelistApplication);
            if (!string.IsNullOrWhiteSpace(implicitCommandLine))
            {
                fullCommandLine = CommandLine + " " + implicitCommandLine;
            }

            // Empty only when CommandLine is empty and no implicit command line applies; the query
            // is then left unset.
            if (!string.IsNullOrEmpty(fullCommandLine))
            {
                uriBuilder.Query = GetFormattedQuery(WhitelistApplication, fullCommandLine);
            }


            return uriBuilder.Uri;
        }

        // Certain snap auto-pops need commandlines to work, otherwise it is opened empty.
        // Same behaviour holds for majority of the applications.
        // update this function if any implicit commandline is required for any other application.

        private static string GetImplicitCommandLine(WhitelistApplication application)
        {
            // TDSwitcher is the only application given an implicit command line.
            if (application == WhitelistApplication.TDSwitcher)
            {
                return "--show";
            }

            return null;
        }

        private static string GetFormattedQuery(WhitelistApplication application, string fullCommandLine)
        {
            // Shortcuts takes the command line verbatim with no leading space.
            // LaunchableShortcutsApplication builds its own URI for a non-empty command line and
            // never reaches this branch.
            if (application == WhitelistApplication.Shortcuts)
            {
                return fullCommandLine ?? "";
            }

            // Note that we prefix with space (to support multiple command lines)
            // and UriBuilder prefixes with a '?' when there is a non-empy query string.
            return " " + fullCommandLine;
        }
    }

    /// <summary>
    ///     Represents a launchable application from the app launcher whitelist.
    /// </summary>
    public class LaunchableStudentCenterApplication : LaunchableWhitelistApplication
    {
        /// <summary>
        ///     Creates a new <see cref="LaunchableStudentCenterApplication"/> instance.
        /// </summary>
        public LaunchableStudentCenterApplication()
        {
        }

        /// <summary>
        ///     Creates a new <see cref="LaunchableStudentCenterApplication"/> instance.
        /// </summary>
        /// <param name="activityName">
        ///     The name of the activity to run, e.g. "Backgrounds".
        /// </param>
        /// <param name="commandLine">
        ///     A command line that will be passed to the application when
        ///     it is launched.
        /// </param>
        [JsonConstructor]
        public LaunchableStudentCenterApplication(string activityName, string commandLine = null)
            : base(WhitelistApplication.StudentCenter, commandLine)
        {
            ActivityName = activityName;
        }

        /// <summary>
        ///     The name of the activity to run, e.g. "Backgrounds".
        /// </summary>
        public string ActivityName { get; private set; }

        /// <summary>
        ///     Gets the label text used when the current LaunchableStudentCenterApplication
        ///     is auto-populated on the command bar.
        /// </summary>
        /// <param name="languageModel">
        ///     The current language model.
        /// </param>
        public override string GetAutoPopulateLabel(ILanguageModel languageModel)
        {
            // A whitespace-only ActivityName counts as absent and the generic label is used.
            if (!string.IsNullOrWhiteSpace(ActivityName))
            {
                return string.Format(Localizer.Instance.Localize("StudentCenterWithActivityFormat", languageModel.CultureInfo), ActivityName);
            }
            return base.GetAutoPopulateLabel(languageModel);
        }

        /// <summary>
        ///     Gets a summary description of the current LaunchableStudentCenterApplication.
        /// </summary>
        public override string GetDescriptionText()
        {
            if (!string.IsNullOrWhiteSpace(ActivityName))
            {
                return string.Format(Strings.StudentCenterCommandDescriptionFormat, FriendlyName, ActivityName);
            }
            return base.GetDescriptionText();
        }

        /// <summary>
        ///     Makes a deep copy of the current LaunchableStudentCenterApplication's parameters.
        /// </summary>
        /// <param name="dstLaunchableApplication">
        ///     The destination LaunchableApplication for which to copy parameters.
        /// </param>
        public override void DeepCopyParameters(LaunchableApplication dstLaunchableApplication)
        {
            // A destination of any other type is left untouched, CommandLine and
            // WhitelistApplication included.
            if (!(dstLaunchableApplication is LaunchableStudentCenterApplication destination))
            {
                return;
            }
            destination.ActivityName = ActivityName;

            // Ensure base properties are copied after deriived properties
            // because launch validation occurs in setter, causing problems
            // if launcheable application associated with base property 
            // (e.g. CommandLine) is not yet set properly.
            base.DeepCopyParameters(destination);
        }

        /// <summary>
        ///     Indicates whether an instance of the current LaunchableStudentCenterApplication is equal
        ///     to another object.
        /// </summary>
        /// <param name="other">
        ///     An object to compare to this instance.
        /// </param>
        /// <returns>
        ///     True if this instance is equal to <paramref name="other"/>; otherwise, false.
        /// </returns>
        /// <remarks>
        ///     Two LaunchableStudentCenterApplication instances must have matching studentcenter activity names
        ///     and whitelist applications to be considered equal.
        /// </remarks>
        public override bool Equals(LaunchableApplication other)
        {
            // Null check.
            if (!(other is LaunchableStudentCenterApplication studentCenterApp))
            {
                // String == is ordinal and treats two nulls as equal; the base call then checks
                // WhitelistApplication and CommandLine.
                return false;
            }
            // StudentCenter ActivityName property of both must be a Match.
            return ActivityName == studentCenterApp.ActivityName && base.Equals(other);
        }

        /// <summary>
        ///     Gets the complete launch URI for the current LaunchableWhitelistApplication.
        /// </summary>
        protected override Uri GetCompleteUri()
        {
            // Without a command line, the URI is built by plain concatenation and bypasses
            // UriBuilder: activity "Backgrounds" gives <base>??'Backgrounds'&&'<SnapUri>', and a
            // null ActivityName gives ''. With a command line, ActivityName plays no part in the
            // URI.
            if (string.IsNullOrEmpty(CommandLine))
            {
                // Launch URI for the activity is different from the app launcher launch URI for the app
                string baseStudentCenterUri = GetBaseUri().OriginalString;
                string activityName = ActivityName ?? string.Empty;
                // The Uri constructor throws UriFormatException if the joined string does not
                // parse.
                return new Uri(baseStudentCenterUri + "??'" + activityName + "'&&'" + AppLauncher.SnapUri + "'");
            }
            return base.GetCompleteUri();
        }
    }

    /// <summary>
    ///     Represents a launchable application from the app launcher whitelist.
    /// </summary>
    public class LaunchableShortcutsApplication : LaunchableWhitelistApplication
    {
        /// <summary>
        ///     Creates a new <see cref="LaunchableShortcutsApplication"/> instance.
        /// </summary>
        public LaunchableShortcutsApplication()
            : base(WhitelistApplication.Shortcuts, null)
        {
        }

        /// <summary>
        ///     Creates a new <see cref="LaunchableShortcutsApplication"/> instance.
        /// </summary>
        /// <param name="commandLine">
        ///     A command line that will be passed to the application when
        ///     it is launched.
        /// </param>
        [JsonConstructor]
        public LaunchableShortcutsApplication(string commandLine)
            : base(WhitelistApplication.Shortcuts, commandLine)
        {
        }

        /// <summary>
        ///     Gets the complete launch URI for the current LaunchableWhitelistApplication.
        /// </summary>
        protected override Uri GetCompleteUri()
        {
            // With a command line the result is <base>run-shortcut?<CommandLine>. The base string
            // is used as is, no separator is added, and CommandLine is not escaped. An empty
            // command line gives the base URI with no query, since Shortcuts has no implicit
            // command line.
            if (!string.IsNullOrEmpty(CommandLine))
            {
                string shortcutsUri = GetBaseUri().OriginalString;
                var runShortcutArgs = "run-shortcut";

                return new Uri(shortcutsUri + runShortcutArgs + "?" + CommandLine);
            }
            return base.GetCompleteUri();
        }
    }

    /// <summary>
    ///     Represents a launchable application from the app launcher whitelist.
    /// </summary>
    public class LaunchableBoardmaker7StudentCenterApplication : LaunchableWhitelistApplication
    {
        /// <summary>
        ///     Creates a new <see cref="LaunchableBoardmaker7StudentCenterApplication"/> instance.
        /// </summary>
        public LaunchableBoardmaker7StudentCenterApplication()
            : base(WhitelistApplication.Boardmaker7StudentCenter, null)
        {
        }

        /// <summary>
        ///     Creates a new <see cref="LaunchableBoardmaker7StudentCenterApplication"/> instance.
        /// </summary>
        /// <param name="commandLine">
        ///     A command line that will be passed to the application when
        ///     it is launched.
        /// </param>
        [JsonConstructor]
        public LaunchableBoardmaker7StudentCenterApplication(string commandLine)
            : base(WhitelistApplication.Boardmaker7StudentCenter, commandLine)
        {
        }

        /// <summary>
        ///     Gets the complete launch URI for the current LaunchableWhitelistApplication.
        /// </summary>
        protected override Uri GetCompleteUri()
        {
            //Command line is not yet supported.
            return base.GetBaseUri();
        }
    }

    /// <summary>
    /// An application launched from a URI the user supplies. Its JSON "Uri" property maps to
    /// SerializedUri; the base Uri property is ignored by JSON, which leaves that name free.
    /// </summary>
    public class LaunchableCustomApplication : LaunchableApplication
    {
        /// <summary>
        ///     Creates a new <see cref="LaunchableCustomApplication"/> instance.
        /// </summary>
        public LaunchableCustomApplication()
        {
        }

        /// <summary>
        ///     Creates a new <see cref="LaunchableCustomApplication"/> instance.
        /// </summary>
        /// <param name="serializedUri">
        ///     The complete launch URI for the application.
        /// </param>
        /// <param name="commandLine">
        ///     A command line that will be passed to the application when
        ///     it is launched.
        /// </param>
        /// <param name="allowOnClosedDevice">
        ///     True if the application is allowed to be launched on
        ///     a closed device; otherwise, false.
        /// </param>
        [JsonConstructor]
        public LaunchableCustomApplication(Uri serializedUri, string commandLine, bool allowOnClosedDevice = false)
            : base(commandLine, allowOnClosedDevice)
        {
            // May be null: FriendlyName then returns null, while building Uri throws in
            // UriBuilder.
            SerializedUri = serializedUri;
        }

        /// <summary>
        ///     The application uri as serialized to JSON.
        /// </summary>
        [JsonProperty("Uri")]
        public Uri SerializedUri { get; private set; }

        /// <summary>
        ///     The friendly name for the application.
        /// </summary>
        public override string FriendlyName
        {
            get
            {
                if (SerializedUri != null && SerializedUri.IsFile)
                {
                    return System.IO.Path.GetFileName(SerializedUri.LocalPath);
                }
                return null;
            }
        }

        /// <summary>
        ///     True if the application's gaze features are enabled on the platform; otherwise, false.
        /// </summary>
        public override bool IsGazeEnabled => false;

        /// <summary>
        ///     A localized string that will be displayed when application is
        ///     not installed on device.
        /// </summary>
        public override string NotInstalledString => string.Format(Strings.LaunchApplicationErrorFormat, SerializedUri.OriginalString);

        /// <summary>
        ///     A localized string that will be displayed when application cannot be
        ///     launched because device is in a closed state.
        /// </summary>
        public override string NotAvailableOnClosedDeviceString => Strings.LaunchApplicationClosedDeviceError;

        /// <summary>
        ///     A localized string that will be dispalayed when application is
        ///     not available on a platform, e.g. "Not supported by iOS".
        /// </summary>
        public override string NotAvailableString => Strings.LaunchApplicationNotSupportedOnIos;

        /// <summary>
        ///     Returns the icon for the application if there is one; otherwise, null.
        /// </summary>
        public override IBritezaImage GetIcon() => null;

        /// <summary>
        ///     Makes a deep copy of the current LaunchableCustomApplication's parameters.
        /// </summary>
        /// <param name="dstLaunchableApplication">
        ///     The destination LaunchableApplication for which to copy parameters.
        /// </param>
        public override void DeepCopyParameters(LaunchableApplication dstLaunchableApplication)
        {
            // A destination of any other type is left untouched, CommandLine included.
            if (!(dstLaunchableApplication is LaunchableCustomApplication destination))
            {
                return;
            }
            destination.SerializedUri = SerializedUri;

            // Ensure base properties are copied after deriived properties
            // because launch validation occurs in setter, causing problems
            // if launcheable application associated with base property 
            // (e.g. CommandLine) is not yet set properly.
            base.DeepCopyParameters(destination);
        }

        /// <summary>
        ///     Indicates whether an instance of the current LaunchableWhitelistApplication is equal
        ///     to another object.
        /// </summary>
        /// <param name="other">
        ///     An object to compare to this instance.
        /// </param>
        /// <returns>
        ///     True if this instance is equal to <paramref name="other"/>; otherwise, false.
        /// </returns>
        /// <remarks>
        ///     Two LaunchableCustomApplication instances must have matching URIs to be considered equal.
        /// </remarks>
        public override bool Equals(LaunchableApplication other)
        {
            // Null check.
            if (!(other is LaunchableCustomApplication customApp))
            {
                return false;
            }

            // URI property of both must be a Match.
            return SerializedUri == customApp.SerializedUri && base.Equals(other);
        }

        /// <summary>
        ///     Gets the base App Launcher URI.
        /// </summary>
        protected override Uri GetBaseUri() => SerializedUri;
    }
}
