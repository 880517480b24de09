using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Turns a font name into the font family of that name, so each font is shown in itself.
    /// </summary>
    public class FontNameToFontFamilyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is string fontName ? new FontFamily(fontName) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
