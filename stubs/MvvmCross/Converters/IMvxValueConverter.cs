// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Globalization;

namespace MvvmCross.Converters
{
    /// <summary>
    /// Converts a bound value for display and back.
    /// </summary>
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
