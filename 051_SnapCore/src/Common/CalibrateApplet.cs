/*
 * An eye-control applet that supplies only a localized title and an identifier string.
 */
using Snap.Core.Locale;
namespace Snap.Core.Common
{
    public class CalibrateApplet : EyeControlApplet
    {
        public override string FriendlyName => Strings.CalibrateTitle;
        protected override string Name { get; } = "com.zalreria.calibrate";
    }
}
