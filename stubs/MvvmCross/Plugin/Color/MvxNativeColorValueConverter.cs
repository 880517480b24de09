// Replacement of MvvmCross written for this build from the program's calls.
using System.Globalization;

namespace MvvmCross.Plugin.Color
{
    /// <summary>
    /// System.Drawing colour to the platform's colour.
    /// </summary>
    public class MvxNativeColorValueConverter : MvxColorValueConverter<System.Drawing.Color>
    {
        protected override System.Drawing.Color Convert(System.Drawing.Color value, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
