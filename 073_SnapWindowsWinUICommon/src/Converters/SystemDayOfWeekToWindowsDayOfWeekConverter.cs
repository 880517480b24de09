using System;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Both enums number the days from Sunday = 0 to Saturday = 6, so the value carries over as is.
    /// </summary>
    public class SystemDayOfWeekToWindowsDayOfWeekConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return (global::Windows.Globalization.DayOfWeek)(int)(DayOfWeek)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return (DayOfWeek)(int)(global::Windows.Globalization.DayOfWeek)value;
        }
    }
}
