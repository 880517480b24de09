// Replacement of MvvmCross written for this build from the program's calls.
using System.Globalization;

namespace MvvmCross.Plugin.Color
{
    /// <summary>
    /// Hex text "#AARRGGBB" (or opaque "#RRGGBB") to the platform's colour.
    /// </summary>
    public class MvxARGBValueConverter : MvxColorValueConverter<string>
    {
        protected override System.Drawing.Color Convert(string value, object parameter, CultureInfo culture)
        {
            return ParseHex(value, alphaFirst: true);
        }
    }
}
