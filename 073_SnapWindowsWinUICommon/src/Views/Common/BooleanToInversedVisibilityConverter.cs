/*
 * Inverse boolean-to-visibility converter that also converts back, mapping the same way as
 * InvertedBoolToVisibleConverter.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Written from its caller's name: true collapses, anything else shows.
    /// </summary>
    public class BooleanToInversedVisibilityConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            string language)
        {
            // Matching the boxed value against true means null or non-bool input shows instead of
            // throwing.
            return value is true ? Visibility.Collapsed : Visibility.Visible;
        }

        public object? ConvertBack(
            object value,
            Type targetType,
            object parameter,
            string language)
        {
            // Only Visible reads back as false; Collapsed, null or any other type reads back as
            // true.
            return value is not Visibility.Visible;
        }
    }
}
