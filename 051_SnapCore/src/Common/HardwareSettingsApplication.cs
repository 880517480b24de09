/*
 * A launchable application with gaze turned off and no icon. Its base URI is a fixed settings URI
 * from AppLauncher, and its not-installed message puts the localized friendly name into a format
 * string.
 */
using System;
using Snap.Core.Locale;

namespace Snap.Core.Common
{
    public class HardwareSettingsApplication : LaunchableApplication
    {
        public HardwareSettingsApplication() : base(null, true) { }
        public override string FriendlyName => Strings.HardwareSettingsApplicationName;
        public override bool IsGazeEnabled => false;
        public override string NotInstalledString => string.Format(Strings.LaunchApplicationErrorFormat, FriendlyName);
        public override string NotAvailableString => Strings.LaunchApplicationNotSupportedOnIos;

        protected override Uri GetBaseUri()
        {
            // new Uri throws UriFormatException if the constant is not a valid absolute URI, so a
            // bad value fails on every call.
            return new Uri(AppLauncher.TouchAdaptiveSettingsUri);
        }

        public override IBritezaImage GetIcon() => null;
    }
}
