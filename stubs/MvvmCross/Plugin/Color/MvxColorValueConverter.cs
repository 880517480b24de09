// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.UI;

namespace MvvmCross.Plugin.Color
{
    /// <summary>
    /// Base of the colour converters: the subclass reads a System.Drawing colour from the value and
    /// the IMvxNativeColor registered in Mvx.IoCProvider makes the platform's colour of it.
    /// </summary>
    public abstract class MvxColorValueConverter<T> : MvxValueConverter<T, object>
    {
        protected abstract System.Drawing.Color Convert(T value, object parameter, CultureInfo culture);

        protected override object Convert(T value, Type targetType, object parameter, CultureInfo culture)
        {
            return Mvx.IoCProvider.Resolve<IMvxNativeColor>().ToNative(Convert(value, parameter, culture));
        }

        /// <summary>
        /// Reads hex colour text with or without a leading '#'. Six digits are RRGGBB and fully
        /// opaque; eight digits are the four channels in the given order.
        /// </summary>
        protected static System.Drawing.Color ParseHex(string text, bool alphaFirst)
        {
            string hex = text.Trim().TrimStart('#');
            uint number = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            switch (hex.Length)
            {
                case 6:
                    return System.Drawing.Color.FromArgb(255, (int)(number >> 16) & 0xFF, (int)(number >> 8) & 0xFF, (int)number & 0xFF);
                case 8 when alphaFirst:
                    return System.Drawing.Color.FromArgb((int)(number >> 24) & 0xFF, (int)(number >> 16) & 0xFF, (int)(number >> 8) & 0xFF, (int)number & 0xFF);
                case 8:
                    return System.Drawing.Color.FromArgb((int)number & 0xFF, (int)(number >> 24) & 0xFF, (int)(number >> 16) & 0xFF, (int)(number >> 8) & 0xFF);
                default:
                    throw new FormatException($"'{text}' is not a colour of 6 or 8 hex digits.");
            }
        }
    }
}
