using System;
using Microsoft.UI.Xaml.Data;
using Snap.Core.Utilities;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Casts a SymbolSearchMode to its integer value and back. Neither direction checks the range,
    /// so any integer becomes an enum value.
    /// </summary>
    public class SymbolSearchModeToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return (int)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return (SymbolSearchMode)value;
        }
    }
}
