// Replacement of MvvmCross written for this build from the program's calls.
using System.Globalization;

namespace MvvmCross.Plugin.Color
{
    /// <summary>
    /// An int 0xRRGGBB to the opaque platform colour.
    /// </summary>
    public class MvxRGBIntColorValueConverter : MvxColorValueConverter<int>
    {
        protected override System.Drawing.Color Convert(int value, object parameter, CultureInfo culture)
        {
            return System.Drawing.Color.FromArgb(255, (value >> 16) & 0xFF, (value >> 8) & 0xFF, value & 0xFF);
        }
    }
}
