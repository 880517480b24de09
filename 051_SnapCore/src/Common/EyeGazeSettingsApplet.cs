/*
 * An eye-control applet that supplies only a localized title and an identifier string.
 */
using Snap.Core.Locale;

namespace Snap.Core.Common
{
    public class EyeGazeSettingsApplet : EyeControlApplet
    {
        public override string FriendlyName => Strings.OpenGazeInteractionSettings;
        protected override string Name { get; } = "com.zalreria.gazesettings";
    }
}
