using System;
using System.Globalization;
using Microsoft.UI.Xaml.Data;
using MvvmCross.Converters;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Exposes a portable MvvmCross value converter to WinUI XAML. The binding's language tag is
    /// handed on as the culture; an empty tag gives the current UI culture.
    /// </summary>
    public class WinUiNativeValueConverter<T> : IValueConverter
        where T : IMvxValueConverter, new()
    {
        private readonly T _wrapped = new T();

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return _wrapped.Convert(value, targetType, parameter, ToCulture(language));
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return _wrapped.ConvertBack(value, targetType, parameter, ToCulture(language));
        }

        private static CultureInfo ToCulture(string language)
        {
            return string.IsNullOrEmpty(language) ? CultureInfo.CurrentUICulture : new CultureInfo(language);
        }
    }
}
