// Replacement of MvvmCross written for this build from the program's calls.
using System.Globalization;

namespace MvvmCross.Plugin.Color
{
    /// <summary>
    /// Hex text "#RRGGBBAA" (or opaque "#RRGGBB") to the platform's colour.
    /// </summary>
    public class MvxRGBAValueConverter : MvxColorValueConverter<string>
    {
        protected override System.Drawing.Color Convert(string value, object parameter, CultureInfo culture)
        {
            return ParseHex(value, alphaFirst: false);
        }
    }
}
