using System;
using Microsoft.UI.Xaml.Data;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Converts between <see cref="BritezaColor"/> and the platform colour, both ways, for the
    /// colour picker. A null colour gives transparent.
    /// </summary>
    public class BritezaColorToUIColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return (value as BritezaColor).ToWColor();
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return ((global::Windows.UI.Color)value).ToBritezaColor();
        }
    }
}
