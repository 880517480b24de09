using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Value converter that translates a bool value to the audio playing state refelct by this context
    /// </summary>
    public class IsPlayingToSymbolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The cast throws for null or a non-bool value; true gives the Pause symbol, false
            // gives Volume.
            return (bool)value ? Symbol.Pause : Symbol.Volume;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language) => DependencyProperty.UnsetValue;
    }
}
