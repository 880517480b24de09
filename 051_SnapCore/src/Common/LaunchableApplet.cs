using System;

namespace Snap.Core.Common
{
    public abstract class LaunchableApplet : LaunchableApplication
    {
        /// <summary>
        ///     Name of the applet as shown in AppLauncher.
        /// </summary>
        protected abstract string Name { get; }

        protected LaunchableApplet()
            : base(commandLine: null, allowOnClosedDevice: true)
        {
        }

        /// <summary>
        ///     A localized string that will be displayed when application is
        ///     not installed on device.
        /// </summary>
        public override string NotInstalledString => string.Format(Locale.Strings.LaunchApplicationErrorFormat, FriendlyName);

        /// <summary>
        ///     A localized string that will be dispalayed when applet is
        ///     not available on a platform, e.g. "Not supported on device".
        /// </summary>
        public override string NotAvailableString => Locale.Strings.LaunchAppletNotSupportedOnDevice;

        /// <summary>
        ///     Gets the label text used when the current LaunchableApplet
        ///     is auto-populated on the command bar.
        /// </summary>
        /// <param name="languageModel">
        ///     The current language model.
        /// </param>
        public override string GetAutoPopulateLabel(Briteza.LanguageModel.Core.ILanguageModel languageModel)
        {
            // The plain FriendlyName is used, not the localized launch format that the base
            // applies.
            return FriendlyName;
        }

        /// <summary>
        ///     Gets the base App Launcher URI.
        /// </summary>
        protected override Uri GetBaseUri() => new UriBuilder("applet", Name).Uri;
    }
}
