/*
 * Binds a bool to a ScrollMode in reverse: true disables scrolling and false gives Auto. Going
 * back, only Disabled becomes true; Enabled and Auto both become false.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Converters
{
    public class InvertedBoolToScrollModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null or non-bool value throws on the unboxing cast.
            return (bool)value ? ScrollMode.Disabled : ScrollMode.Auto;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return (ScrollMode)value == ScrollMode.Disabled;
        }
    }
}
