/*
 * Maps a bool to Visibility for WinUI bindings. Unlike the other bool converters here, it also
 * converts back, so two-way bindings work.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// True shows, anything else collapses.
    /// </summary>
    public class BoolToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is true ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only Visibility.Visible gives true; Collapsed or any non-Visibility value gives
            // false.
            return value is Visibility.Visible;
        }
    }
}
