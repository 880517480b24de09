/*
 * Maps a boolean to visibility the inverse way and maps visibility back to the matching boolean.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// True collapses, anything else shows.
    /// </summary>
    public class InvertedBoolToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // This is a pattern match, so null or a non-bool shows rather than throwing.
            return value is true ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Collapsed, null or any non-Visibility value reads back as true; only Visible gives
            // false.
            return value is not Visibility.Visible;
        }
    }
}
