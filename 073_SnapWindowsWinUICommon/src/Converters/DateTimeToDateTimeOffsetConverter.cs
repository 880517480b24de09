using System;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Converts a view model's date to the date picker's DateTimeOffset and back. A cleared picker
    /// gives DateTime.MinValue, which the view model's date setters ignore.
    /// </summary>
    public class DateTimeToDateTimeOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return new DateTimeOffset((DateTime)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value is DateTimeOffset date ? date.DateTime : DateTime.MinValue;
        }
    }
}
