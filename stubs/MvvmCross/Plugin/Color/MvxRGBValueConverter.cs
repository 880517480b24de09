// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Globalization;

namespace MvvmCross.Plugin.Color
{
    /// <summary>
    /// Hex text "#RRGGBB" to the opaque platform colour.
    /// </summary>
    public class MvxRGBValueConverter : MvxColorValueConverter<string>
    {
        protected override System.Drawing.Color Convert(string value, object parameter, CultureInfo culture)
        {
            if (value.Trim().TrimStart('#').Length != 6)
            {
                throw new FormatException($"'{value}' is not an RGB colour of 6 hex digits.");
            }

            return ParseHex(value, alphaFirst: false);
        }
    }
}
