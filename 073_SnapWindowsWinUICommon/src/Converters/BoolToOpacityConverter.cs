using System;
using Microsoft.UI.Xaml.Data;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// True gives full opacity and anything else none, so a hidden element keeps its place in the
    /// layout. The pages pair it with IsHitTestVisible on the same value.
    /// </summary>
    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is true ? 1.0 : 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
