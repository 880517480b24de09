using System;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Gives EqualsValue when the bound value is null, and NotEqualsValue otherwise. The pages use
    /// it for sizes (FontSize, Height), so both values are doubles set on the resource.
    /// </summary>
    public class EqualsToValueConverter : IValueConverter
    {
        public double EqualsValue { get; set; }

        public double NotEqualsValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value == null ? EqualsValue : NotEqualsValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
