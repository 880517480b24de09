using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Written from its caller's name: a point as "X, Y"; any other value gives an empty string.
    /// One-way binding only; ConvertBack returns null.
    /// </summary>
    public class BritezaPointToStringConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            string language)
        {
            return value is BritezaPoint point ? $"{point.X}, {point.Y}" : string.Empty;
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
