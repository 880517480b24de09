/*
 * Maps a boolean to visibility directly and maps visibility back to a boolean for two-way
 * bindings.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Written from its caller's name: true shows, anything else collapses.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            string language)
        {
            // Null and non-bool values collapse through the pattern match, with no cast that could
            // throw.
            return value is true ? Visibility.Visible : Visibility.Collapsed;
        }

        public object? ConvertBack(
            object value,
            Type targetType,
            object parameter,
            string language)
        {
            // Only Visible reads back as true; anything else, including null, gives false.
            return value is Visibility.Visible;
        }
    }
}
