using System;
using Microsoft.UI.Xaml.Data;
using Windows.Globalization;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// True gives the 24-hour clock and anything else the 12-hour clock.
    /// </summary>
    public class BoolToTimePickerClockIdentifierConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is true ? ClockIdentifiers.TwentyFourHour : ClockIdentifiers.TwelveHour;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
