using System;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Gives EqualsValue when the bound value equals Value (null unless set), and NotEqualsValue
    /// otherwise.
    /// </summary>
    public class EqualsToValueConverter : IValueConverter
    {
        public object Value { get; set; }

        public object EqualsValue { get; set; }

        public object NotEqualsValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return Equals(value, Value) ? EqualsValue : NotEqualsValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
