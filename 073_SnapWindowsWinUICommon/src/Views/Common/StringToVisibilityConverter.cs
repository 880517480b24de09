using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Written from its caller's name: a non-empty string shows, null or empty collapses. One-way
    /// binding only; ConvertBack returns null.
    /// </summary>
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            string language)
        {
            return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object? ConvertBack(
            object value,
            Type targetType,
            object parameter,
            string language)
        {
            return null;
        }
    }
}
