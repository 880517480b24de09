/*
 * Turns a color entry into a brush for XAML binding, and only a concrete color supplies an actual
 * color value, through ToWColor.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class ColorInfoToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            string language)
        {
            if (value is ConcreteColor concrete)
            {
                return new SolidColorBrush(concrete.Color.ToWColor());
            }

            // New, no-color and image entries, null and any other value all get a fresh brush with
            // no color assigned.
            return new SolidColorBrush();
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
