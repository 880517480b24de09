using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Turns a <see cref="BritezaColor"/> into a solid brush of that colour. A null colour gives a
    /// transparent brush, as ToWColor does.
    /// </summary>
    public class BritezaColorToNativeColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return new SolidColorBrush((value as BritezaColor).ToWColor());
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
