/*
 * Shows a transparency image only when the bound color is fully transparent, for use in a one-way
 * visibility binding.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class ColorToTransparentImageVisibilityConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            string language)
        {
            // Only alpha decides: A of 0 gives Visible, while A of 1 or 255 gives Collapsed, and
            // any value that is not a BritezaColor, null included, also gives Visible.
            if (value is BritezaColor color && color.A != 0)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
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
